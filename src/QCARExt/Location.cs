/*
 * Enumerates regions with explicit integer values zero through three.
 */
using UnityEngine;

namespace QCARExt
{
    public enum Location
    {
        Mainland        = 0,
        TaiWan          = 1,
        US              = 2,
        Europe          = 3,
    }
}
