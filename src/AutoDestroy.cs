using UnityEngine;
using System.Collections;

public class AutoDestroy : MonoBehaviour {

	// Use this for initialization
	void Start () {
        StartCoroutine(OnAutoDestroy());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Removes the object eight seconds after it starts, whatever it is doing.
    /// </summary>
    IEnumerator OnAutoDestroy()
    {
        yield return new WaitForSeconds(8);

        Destroy(this.gameObject);
    }
}
