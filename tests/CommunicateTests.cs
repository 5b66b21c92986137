/*
 * Tests Communicate against a GameServer that is started once per process on a free loopback port,
 * with two announcements and a temporary folder for its /cdn/ files. Each test drives
 * Communicate's coroutines to the end with Run, then checks both what Communicate reports and what
 * the server kept in its users list. PlayerPrefs and the server's users are static and shared, so
 * every test begins from state that earlier tests may have left. LoggedIn gives a Communicate that
 * has registered and logged in.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class CommunicateTests
{
	static string folder;
	static string address;
	static GameServer server;

	// Runs before any test of this class, so that none reaches the code's fixed address.
	static CommunicateTests()
	{
		// Binding to port 0 makes the system pick a free port; the listener is stopped again so
		// that GameServer can bind that same port.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GameServerCdn")).FullName;
		address = "http://127.0.0.1:" + port + "/";
		server = new GameServer(port, new string[] { "first news", "second news" }, folder);
		server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + port);
	}

	/// <summary>
	/// Only drains the enumerator. This is enough because the stub WWW has already finished its
	/// request by the time it is yielded.
	/// </summary>
	static void Run(IEnumerator coroutine)
	{
		while (coroutine.MoveNext())
		{
		}
	}

	static Communicate LoggedIn()
	{
		Communicate communicate = new Communicate();
		Run(communicate.Resist());
		Run(communicate.Login());
		return communicate;
	}

	static GameUser User(Communicate communicate)
	{
		// The server numbers users Count + 1 at registration and never removes any, so the first
		// registered user, id 1, sits at index 0.
		return server.users[communicate.GetUserID() - 1];
	}

	[Fact]
	public void ResistKeepsTheGuidForLogin()
	{
		Communicate communicate = new Communicate();
		Run(communicate.Resist());
		Assert.Equal(1, communicate.GetResult());
		Assert.NotEqual(string.Empty, communicate.GetGuid());
		Assert.Equal(communicate.GetGuid(), PlayerPrefs.GetString("guid"));

		Run(communicate.Login());
		Assert.Equal(1, communicate.GetResult());
		Assert.Equal(communicate.GetGuid(), User(communicate).guid);
	}

	[Fact]
	public void LoginKeepsItsSessionUntilForced()
	{
		Communicate communicate = LoggedIn();
		Assert.True(communicate.GetUserID() > 0);
		// A second Login without LoginForce is expected to reuse the session, so the server's
		// login count stays at 1.
		Run(communicate.Login());
		Assert.Equal(1, communicate.GetResult());
		Assert.Equal(1, User(communicate).logins);

		communicate.LoginForce();
		Run(communicate.Login());
		Assert.Equal(1, communicate.GetResult());
		Assert.Equal(2, User(communicate).logins);

		// A refused login leaves no session to reuse.
		PlayerPrefs.SetString("guid", "never-registered");
		communicate.LoginForce();
		Run(communicate.Login());
		// The second Login checks that no session was kept from the refused one.
		Run(communicate.Login());
		Assert.Equal(0, communicate.GetResult());

		Communicate stranger = new Communicate();
		// This fresh Communicate still reads the unregistered guid left in PlayerPrefs above, so
		// the server answers ERR_NOT_REGISTERED.
		Run(stranger.Login());
		Assert.Equal(0, stranger.GetResult());
		Assert.Equal(GameServer.ERR_NOT_REGISTERED, stranger.GetErrCd());
	}

	[Fact]
	public void GamehomeLoadsAnnouncementsAndBothBanners()
	{
		Communicate communicate = LoggedIn();
		bool fromServer = false;
		bool offline = false;
		// The banner is expected to come sometimes from the server and sometimes from a fixed
		// offline one, so the test repeats Gamehome up to 40 times until it has seen both. The
		// server sends banner_img base64-encoded, so a match with address + cdn/banner.png shows
		// that the client decoded it.
		for (int i = 0; i < 40 && !(fromServer && offline); i++)
		{
			Run(communicate.Gamehome());
			Assert.Equal(1, communicate.GetResult());
			fromServer |= communicate.GetBannerURL() == address + "cdn/banner.png";
			offline |= communicate.GetBannerLink() == "http://www.banner-sponsor.example";
		}
		Assert.True(fromServer && offline);
		Assert.Equal("first news", communicate.GetAnnounce(0));
		Assert.Equal("second news", communicate.GetAnnounce(1));
		// Indexes outside the list, whether -1 or the list length, are expected to give the same
		// value, the empty string for index 2.
		Assert.Equal(string.Empty, communicate.GetAnnounce(2));
		Assert.Equal(communicate.GetAnnounce(-1), communicate.GetAnnounce(communicate.GetAnnounceListLength()));

		Communicate stranger = new Communicate();
		Run(stranger.Gamehome());
		Assert.Equal(0, stranger.GetResult());
		Assert.Equal(GameServer.ERR_BAD_SESSION, stranger.GetErrCd());
		Assert.Equal(stranger.GetAnnounce(-1), stranger.GetAnnounce(0));
	}

	[Fact]
	public void GoalAlbumsAndTapsReachTheServerInStep()
	{
		Communicate communicate = LoggedIn();
		Run(communicate.SetGoal());
		Run(communicate.SetHaveAlbum(3));
		Run(communicate.SetTapCount("banner"));
		Run(communicate.SetTapCount("banner"));
		Assert.Equal(1, User(communicate).goals);
		Assert.Equal(3, User(communicate).have_album);
		// The server adds each cnt to a running total, so two calls are expected to leave 2.
		Assert.Equal(2, User(communicate).taps["banner"]);

		// The server replaces the ott on every session call and refuses a stale one, so this
		// success shows the client kept each new ott through the four calls.
		Run(communicate.Gamehome());
		Assert.Equal(1, communicate.GetResult());
	}

	[Fact]
	public void ReceiptsReachTheServerAndAreUnpaid()
	{
		Communicate communicate = LoggedIn();
		Run(communicate.SavePurchaseAndroid("{\"orderId\":\"1\"}", "signature"));
		Run(communicate.SavePurchaseIphone("receipt"));
		// The server stores signed_data and then signature for Android and receipt for iPhone, in
		// the order they arrived.
		Assert.Equal(new string[] { "{\"orderId\":\"1\"}", "signature", "receipt" }, User(communicate).receipts);

		// A reply for an unpaid receipt still carries a fresh ott, which the client must keep for
		// this Gamehome to succeed.
		Run(communicate.Gamehome());
		Assert.Equal(1, communicate.GetResult());
	}

	[Fact]
	public void GetContentsWritesOnlyWhatWasServed()
	{
		File.WriteAllBytes(Path.Combine(folder, "contents.bin"), new byte[] { 1, 2, 3 });
		// Files from earlier runs are removed first, so they cannot make the checks below pass.
		File.Delete(Path.Combine(Application.persistentDataPath, "contents.bin"));
		File.Delete(Path.Combine(Application.persistentDataPath, "missing.bin"));

		Communicate communicate = new Communicate();
		Run(communicate.GetContents(address + "cdn/contents.bin"));
		Assert.True(communicate.GetContentsFinish);
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "contents.bin")));

		communicate = new Communicate();
		// The server answers 404 for the missing file. The stub WWW then sets error, and the test
		// expects the download to finish without writing a file.
		Run(communicate.GetContents(address + "cdn/missing.bin"));
		Assert.True(communicate.GetContentsFinish);
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "missing.bin")));
	}

	[Fact]
	public void DiffChksumReadsHexDigits()
	{
		Communicate communicate = new Communicate();
		// Two different checksums are accepted for "{}", while a change in one digit or a missing
		// digit is refused.
		Assert.True(communicate.diffChksum("{}", "06EEE000"));
		Assert.True(communicate.diffChksum("{}", "A770E000"));
		Assert.False(communicate.diffChksum("{}", "06EEF000"));
		Assert.False(communicate.diffChksum("{}", "06EEE00"));
	}

	[Fact]
	public void SetColliderSwitchesTheUIRootsCollider()
	{
		Communicate communicate = new Communicate();
		// With no "UI Root" in the scene, SetCollider is expected not to throw.
		communicate.SetCollider(false);
		Assert.Null(GameObject.Find("UI Root"));

		GameObject uiRoot = new GameObject("UI Root");
		GameObject collider = new GameObject("Collider");
		collider.transform.parent = uiRoot.transform;
		communicate.SetCollider(false);
		Assert.False(collider.activeSelf);
		communicate.SetCollider(true);
		Assert.True(collider.activeSelf);
	}
}
