// Job 5: the local cache and the downloads (LocalFileManager, the four caches, DownloadManager,
// RemoteFileDownloadWorker, ReportAgent) against the content service stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using QCARExt;
using UnityEngine;
using Xunit;
using ErrorCode = QCARExt.RemoteFileDownloadWorker.DownloadErrorCode;

public class CacheTests
{
	const string Res = "http://res.contentserver.example/files/";

	/// <summary>
	/// Lowercase hex MD5 of a file the service serves, used as the expected checksum.
	/// </summary>
	static string Md5(Service s, string file) { return Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(s.PathOf("files/" + file)))); }

	static Dictionary<string, object> Info(string id, string url, string md5, string timeStamp = "1400000000", string priority = "0")
	{
		return new Dictionary<string, object> { { "id", id }, { "url", url }, { "md5", md5 }, { "timeStamp", timeStamp }, { "priority", priority } };
	}

	/// <summary>
	/// datFile changes only the dat URL, while datMd5 always holds the real dat file's sum, so
	/// passing none.dat gives a failing download.
	/// </summary>
	static RemoteQCARDataSetInfo DataSet(Service s, string datFile, string priority = "0")
	{
		return RemoteQCARDataSetInfo.Parse(new Dictionary<string, object> {
			{ "id", "sample70001" }, { "xmlUrl", Res + "datasets/sample70001.xml" }, { "xmlMd5", Md5(s, "datasets/sample70001.xml") },
			{ "datUrl", Res + "datasets/" + datFile }, { "datMd5", Md5(s, "datasets/sample70001.dat") }, { "timeStamp", "1400000000" }, { "priority", priority } });
	}

	/// <summary>
	/// Subscribes h to OnRefreshFinished on whichever concrete cache type cache is. The returned
	/// poll turns true once the event has fired, and result then gives the error code it carried.
	/// Calling result before that throws, because code.Value is read on a null nullable.
	/// </summary>
	static Func<bool> Finished(ILocalCache cache, out Func<ErrorCode> result)
	{
		ErrorCode? code = null;
		EventHandler<LocalCacheRefreshFinishedEventArgs> h = (o, e) => code = e.DownloadResult.errorCode;
		if (cache is LocalCacheVideo v) v.OnRefreshFinished += h;
		if (cache is LocalCache3DModel m) m.OnRefreshFinished += h;
		if (cache is LocalCacheImage i) i.OnRefreshFinished += h;
		if (cache is LocalCacheQCARDataSet d) d.OnRefreshFinished += h;
		result = () => code.Value;
		return () => code != null;
	}

	[Fact]
	public void VideoCacheDownloadsThroughTheQueueKeepsItsRecordAndClears()
	{
		World.Start();
		using Service s = new Service();
		// Priority 6000 is above the queue's threshold of 5000, so this download is not held back.
		RemoteARObjectInfo_Video info = RemoteARObjectInfo_Video.Parse(Info("v70001", Res + "videos/v70001.mp4", Md5(s, "videos/v70001.mp4"), priority: "6000"));
		ILocalCache cache = LocalCacheManager.Instance.GetLocalCacheVideo("v70001");
		// The manager returns the same cache object for the same id.
		Assert.Same(cache, LocalCacheManager.Instance.GetLocalCacheVideo("v70001"));
		// With no record yet, any info counts as obsolete.
		Assert.True(cache.IsObsolete(info));

		Func<bool> done = Finished(cache, out Func<ErrorCode> result);
		cache.Refresh(info, true, false, false);
		Assert.True(World.RunUntil(done, 60));
		Assert.Equal(ErrorCode.OK, result());
		string file = LocalFileManager.Instance.ComposeVideoFileFullPath("v70001");
		Assert.Equal(File.ReadAllBytes(s.PathOf("files/videos/v70001.mp4")), File.ReadAllBytes(file));
		Assert.True(cache.CheckSanity());
		Assert.False(cache.IsObsolete(info));
		// A newer timestamp on the service makes the cached copy obsolete; an equal or older one does not.
		Assert.True(cache.IsObsolete(RemoteARObjectInfo_Video.Parse(Info("v70001", info.Url, info.Md5, "1400000001"))));
		Assert.False(cache.IsObsolete(RemoteARObjectInfo_Video.Parse(Info("v70001", info.Url, info.Md5, "1300000000"))));

		// Clear removes the file and the record, after which the same info is obsolete again.
		Assert.True(cache.Clear());
		Assert.False(File.Exists(file));
		Assert.False(cache.IsRecordExist());
		Assert.True(cache.IsObsolete(info));
	}

	[Fact]
	public void ModelImageAndDataSetCachesRefreshNowAndClearTheirOwnFiles()
	{
		World.Start();
		using Service s = new Service();
		RemoteARObjectInfo_3DModel model = RemoteARObjectInfo_3DModel.Parse(Info("m70001", Res + "bundles/m70001.easyarbundle", Md5(s, "bundles/m70001.easyarbundle")));
		RemoteImageInfo image = RemoteImageInfo.Parse(Info("5001", Res + "images/5001.png", Md5(s, "images/5001.png")));
		// Each row holds a cache, the info to refresh it from, and the file that refresh is
		// expected to write.
		var caches = new (ILocalCache cache, DownloadableInfo info, string file)[] {
			(LocalCacheManager.Instance.GetLocalCache3DModel("m70001", model.Ext), model, LocalFileManager.Instance.ComposeModelFileFullPath("m70001", ".easyarbundle")),
			(LocalCacheManager.Instance.GetLocalCacheImage("5001", image.Ext), image, LocalFileManager.Instance.ComposeImageFileFullPath("5001", ".png")),
			(LocalCacheManager.Instance.GetLocalCacheQCARDataSet("sample70001"), DataSet(s, "sample70001.dat"), LocalFileManager.Instance.ComposeQCARDataDatFileFullPath("sample70001")),
		};
		// A video of the same id as the model keeps its file when the model is cleared.
		string video = LocalFileManager.Instance.ComposeVideoFileFullPath("m70001");
		// The video folder is made by hand so a file can be written there without any video
		// download.
		LocalFileManager.Instance.CreateVideoDir("m70001");
		File.WriteAllText(video, "video");

		foreach (var (cache, info, file) in caches)
		{
			Func<bool> done = Finished(cache, out Func<ErrorCode> result);
			// A refresh must end with OK and IsRefreshing false, leave a sane cache, and then be
			// cleared before the next row.
			cache.Refresh(info, true, false, true);
			Assert.True(World.RunUntil(done, 60), file);
			Assert.Equal(ErrorCode.OK, result());
			Assert.False(cache.IsRefreshing(), file);
			Assert.True(File.Exists(file));
			Assert.True(cache.CheckSanity());
			Assert.False(cache.IsObsolete(info));
			cache.Clear();
			Assert.False(File.Exists(file), file);
			Assert.False(cache.IsRecordExist());
		}
		Assert.True(File.Exists(video));

		// With the service gone each refresh fails and stores no record, a video's neither.
		s.Content.Stop();
		// A video cache v1 with an empty md5 is added. Every refresh must still raise its finished
		// event, or RunUntil would time out, and must keep no record.
		foreach (var (cache, info, file) in caches.Append((LocalCacheManager.Instance.GetLocalCacheVideo("v1"), RemoteARObjectInfo_Video.Parse(Info("v1", Res + "videos/v70001.mp4", "")), video)))
		{
			Func<bool> done = Finished(cache, out _);
			cache.Refresh(info, true, false, true);
			Assert.True(World.RunUntil(done, 60), file);
			Assert.False(cache.IsRecordExist(), file);
		}
	}

	[Fact]
	public void QueueStartsDataSetsFirstThenByPriorityAndHoldsLowOnesUntilRaisedOrAskedNow()
	{
		World.Start();
		using Service s = new Service();
		// A fresh temporary folder keeps the plain file names low, high and so on from colliding.
		string dir = Directory.CreateTempSubdirectory("queue").FullName;
		var order = new List<string>();
		DownloadManager queue = DownloadManager.Instance;
		// Every task adds "name errorCode" when it finishes, so order shows the sequence in which
		// the queue ran them.
		int Enqueue(DownloadableInfo info, string url, string name) =>
			queue.EnqueueTask(info, url, "", Path.Combine(dir, name), false, (id, r) => order.Add(name + " " + r.errorCode), null);
		string videoUrl = Res + "videos/v70001.mp4";
		DownloadableInfo Video(string id, string priority) => RemoteARObjectInfo_Video.Parse(Info(id, videoUrl, "", priority: priority));

		// Priority 10 is under the threshold, so this task waits.
		DownloadableInfo low = Video("low", "10");
		Enqueue(low, videoUrl, "low");
		Enqueue(Video("high", "6000"), videoUrl, "high");
		Enqueue(Video("higher", "7000"), videoUrl, "higher");
		// Enqueued last yet finished first: data sets go ahead of videos, then 7000 goes ahead of
		// 6000.
		Enqueue(DataSet(s, "sample70001.dat"), Res + "datasets/sample70001.xml", "dataset");
		Assert.True(queue.IsInQueue(low, videoUrl, "", Path.Combine(dir, "low")));
		Assert.True(World.RunUntil(() => order.Count == 3, 60));
		World.RunSeconds(1); // the head is under the threshold of 5000: the queue waits
		Assert.Equal(new[] { "dataset OK", "higher OK", "high OK" }, order);

		// Releases the held task for this info, and it then runs to OK.
		queue.StartPostponedDownload(low);
		Assert.True(World.RunUntil(() => order.Count == 4, 60));
		Assert.Equal("low OK", order[3]);
		Assert.Equal(File.ReadAllBytes(s.PathOf("files/videos/v70001.mp4")), File.ReadAllBytes(Path.Combine(dir, "low")));

		// DownloadNow takes a queued task out and starts it at once, with the callbacks it was queued with.
		DownloadableInfo later = Video("later", "0");
		// Priority 0 is also under the threshold, so a second later it still has not run.
		Enqueue(later, videoUrl, "later");
		World.RunSeconds(1);
		Assert.Equal(4, order.Count);
		queue.DownloadNow(later, videoUrl, "", Path.Combine(dir, "later"), false, null, null);
		// DownloadNow removes the task from the queue at once, before it completes.
		Assert.False(queue.IsInQueue(later, videoUrl, "", Path.Combine(dir, "later")));
		Assert.True(World.RunUntil(() => order.Count == 5, 60));
		Assert.Equal("later OK", order[4]);

		// A task without a finish callback gives its worker back when done: the next one starts.
		queue.EnqueueTask(Video("silent", "6000"), videoUrl, "", Path.Combine(dir, "silent"), false, null, null);
		Enqueue(Video("next", "6000"), videoUrl, "next");
		// next finishes only if the worker that ran silent was returned.
		Assert.True(World.RunUntil(() => order.Count == 6, 60));
	}

	[Fact]
	public void WorkerChecksMd5AndReportsMissingFilesAndWriteFailures()
	{
		World.Start();
		using Service s = new Service();
		string dir = Directory.CreateTempSubdirectory("worker").FullName;
		string url = Res + "videos/v70001.mp4", md5 = Md5(s, "videos/v70001.mp4");
		var results = new Dictionary<string, ErrorCode>();
		int progressCalls = 0;
		void Download(string name, string from, string sum, string to)
		{
			RemoteFileDownloadWorker worker = RemoteFileDownloadWorker.NewWorker();
			RemoteFileDownloadWorker.OnDownloadFinished done = (w, path, r) => { Assert.Equal(to, path); results[name] = r.errorCode; };
			if (sum == null) worker.DownLoadAsync(from, to, done, (w, p) => progressCalls++);
			else worker.DownLoadAsyncWithMd5Check(from, sum, to, done, (w, p) => progressCalls++);
		}

		// An upper-case sum still passes, so the sum comparison ignores case.
		Download("good", url, md5.ToUpperInvariant(), Path.Combine(dir, "good.mp4"));
		// A sum that does not match the file gives MD5_NOT_SAME, and the downloaded file is not
		// kept.
		Download("mismatch", url, "00000000000000000000000000000000", Path.Combine(dir, "mismatch.mp4"));
		// A null sum uses DownLoadAsync, which has no check. The missing file gives WWW_ERROR and
		// leaves no file.
		Download("missing", Res + "videos/none.mp4", null, Path.Combine(dir, "missing.mp4"));
		// The folder does not exist and is not created, so the write gives FILE_WRITE_ERROR.
		Download("unwritable", url, null, Path.Combine(dir, "no such folder", "v.mp4"));
		Assert.True(World.RunUntil(() => results.Count == 4, 60));

		Assert.Equal(ErrorCode.OK, results["good"]);
		Assert.Equal(File.ReadAllBytes(s.PathOf("files/videos/v70001.mp4")), File.ReadAllBytes(Path.Combine(dir, "good.mp4")));
		Assert.Equal(ErrorCode.MD5_NOT_SAME, results["mismatch"]);
		Assert.False(File.Exists(Path.Combine(dir, "mismatch.mp4")));
		Assert.Equal(ErrorCode.WWW_ERROR, results["missing"]);
		Assert.False(File.Exists(Path.Combine(dir, "missing.mp4")));
		Assert.Equal(ErrorCode.FILE_WRITE_ERROR, results["unwritable"]);
		Assert.True(progressCalls > 0);
		World.RunSeconds(0.2f); // the workers remove themselves
		// Workers are game objects whose names start with RemoteFileDownloadWorker, and none
		// remain.
		Assert.DoesNotContain(Host.AllObjects(), o => o.name.StartsWith("RemoteFileDownloadWorker"));
	}

	[Fact]
	public void DataSetWhoseDatFailsReportsTheDatErrorAndStaysObsolete()
	{
		World.Start();
		using Service s = new Service();
		LocalCacheQCARDataSet cache = (LocalCacheQCARDataSet)LocalCacheManager.Instance.GetLocalCacheQCARDataSet("sample70001");
		// The xml is real and the dat is missing: the xml file is written, but the failed dat
		// makes the whole refresh fail with WWW_ERROR and keep no record.
		RemoteQCARDataSetInfo broken = DataSet(s, "none.dat");
		Func<bool> done = Finished(cache, out Func<ErrorCode> result);
		cache.Refresh(broken, true, false, true);
		Assert.True(World.RunUntil(done, 60));
		Assert.Equal(ErrorCode.WWW_ERROR, result());
		Assert.True(File.Exists(LocalFileManager.Instance.ComposeQCARDataXmlFileFullPath("sample70001")));
		Assert.False(cache.IsRecordExist());
		Assert.True(cache.IsObsolete(broken));
	}

	[Fact]
	public void LocalFileManagerBuildsItsFoldersAndDeletesByKind()
	{
		World.Start();
		LocalFileManager files = LocalFileManager.Instance;
		// The remote data directory already exists after World.Start.
		Assert.True(files.IsRemoteDataDirectoryComplete());

		Assert.True(files.CreateModelDir("m1"));
		File.WriteAllText(files.ComposeModelFileFullPath("m1", ".assetbundle"), "x");
		File.WriteAllText(Path.Combine(files.ComposeModelSubFolderFullPath("m1"), "other"), "x");
		Assert.True(files.IsModelFileExist("m1", ".assetbundle"));
		files.DeleteModelData("m1"); // the whole item folder, whatever is in it
		Assert.False(Directory.Exists(files.ComposeModelSubFolderFullPath("m1")));

		Assert.True(files.CreateQCARDataSetDir("d1"));
		File.WriteAllText(files.ComposeQCARDataXmlFileFullPath("d1"), "x");
		Assert.False(files.IsQCARDataFileExist("d1")); // both files are needed
		File.WriteAllText(files.ComposeQCARDataDatFileFullPath("d1"), "x");
		Assert.True(files.IsQCARDataFileExist("d1"));
		files.DeleteQCARDataSet("d1");
		Assert.False(Directory.Exists(files.ComposeQCARDataSetSubFolderFullPath("d1")));

		// Removing the video folder leaves the directory incomplete until BuildRemoteDataDirectory
		// makes it again.
		files.DeleteAllVideoData();
		Assert.False(files.IsRemoteDataDirectoryComplete());
		Assert.True(files.BuildRemoteDataDirectory());
		Assert.True(files.IsRemoteDataDirectoryComplete());
		// DeleteAllRemoteData removes the root folder itself.
		files.DeleteAllRemoteData();
		Assert.False(Directory.Exists(files.RemoteDataRootFullPath));
		Assert.True(files.CreateImageDir("i1")); // makes the missing parents
		Assert.True(Directory.Exists(files.ComposeImageSubFolderFullPath("i1")));
	}

	[Fact]
	public void ReportAgentSendsItsQueueOneAtATimeInOrderAndGoesOnAfterAFailure()
	{
		World.Start();
		using Service s = new Service();
		// The middle URL names a file the service lacks, so its request fails, and the third must
		// still be sent after it.
		string[] urls = {
			"http://stat.contentserver.example/index.php?r=StatAPI/QueryTime&name=first",
			"http://res.contentserver.example/files/no-such-report",
			"http://stat.contentserver.example/index.php?r=StatAPI/QueryTime&name=third",
		};
		foreach (string url in urls) ReportAgent.Instance.Enqueue(url);
		// Drops the four-character method prefix ("GET ") and keeps only these three URLs, in the
		// order they arrived.
		string[] Sent() => s.Content.Requests.Where(r => urls.Contains(r.Substring(4))).Select(r => r.Substring(4)).ToArray();
		Host.RunFrame();
		// After one frame at most one report has gone out, because the agent sends them one at a
		// time.
		Assert.True(Sent().Length <= 1);
		Assert.True(World.RunUntil(() => Sent().Length == 3, 60));
		Assert.Equal(urls, Sent());
	}
}
