/*
 * Declares checks on a locally cached record and file, clearing, and a DownloadableInfo-driven
 * refresh.
 */
namespace QCARExt
{
    public interface ILocalCache
    {
        bool		IsRecordExist();
        bool		IsFileExist();
        bool		IsObsolete(DownloadableInfo info);
        bool		CheckSanity();
        bool		Clear();

        bool		IsRefreshing();
        void		Refresh(DownloadableInfo info, bool checkMd5, bool force, bool now);
    }
}
