// Plain stand-in for the game's server, which can't be had here: the /api paths that Communicate posts to
// and the files under /cdn/, on HttpListener at 127.0.0.1, everything kept in memory.
// dotnet run --project stubs/GameServer -- PORT [ANNOUNCEMENT...]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using LitJson;

public class GameUser
{
	public int user_id;
	public string guid;
	public string sess = string.Empty;
	public int ott;
	public int logins;
	public int goals;
	public int have_album;
	public Dictionary<string, int> taps = new Dictionary<string, int>();
	public List<string> receipts = new List<string>();
}

public class GameServer
{
	public const int ERR_ALREADY_REGISTERED = 40002;
	public const int ERR_NOT_REGISTERED = 90001;
	public const int ERR_BAD_SESSION = 90002;
	public const int ERR_UNPAID = 90003;

	public List<GameUser> users = new List<GameUser>();

	string address;
	string[] announcements;
	string folder;
	HttpListener listener = new HttpListener();
	Random random = new Random();

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		string[] announcements = new string[Math.Max(args.Length - 1, 0)];
		Array.Copy(args, 1, announcements, 0, announcements.Length);
		new GameServer(port, announcements, Directory.GetCurrentDirectory()).Start();
		Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}

	public GameServer(int port, string[] announcements, string folder)
	{
		this.address = "http://127.0.0.1:" + port + "/";
		this.announcements = announcements;
		this.folder = folder;
	}

	public void Start()
	{
		this.listener.Prefixes.Add(this.address);
		this.listener.Start();
		Thread thread = new Thread(Listen);
		thread.IsBackground = true;
		thread.Start();
	}

	void Listen()
	{
		while (true)
		{
			HttpListenerContext context = this.listener.GetContext();
			string path = context.Request.Url.AbsolutePath;
			NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			Console.WriteLine(path + " " + form);
			byte[] body = new byte[0];
			if (path.StartsWith("/cdn/"))
			{
				string file = Path.Combine(this.folder, Path.GetFileName(path));
				if (File.Exists(file))
				{
					body = File.ReadAllBytes(file);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
			}
			else
			{
				body = Encoding.UTF8.GetBytes(JsonMapper.ToJson(Answer(path, form)));
			}
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	Dictionary<string, object> Answer(string path, NameValueCollection form)
	{
		Dictionary<string, object> reply = new Dictionary<string, object>();
		reply["result"] = 0;
		reply["err_cd"] = 0;
		reply["ott"] = 0;
		reply["cs"] = form["cs"] ?? string.Empty;

		if (path == "/api/regist")
		{
			if (Find(form["guid"], null) != null)
			{
				reply["err_cd"] = ERR_ALREADY_REGISTERED;
				return reply;
			}
			GameUser user = new GameUser();
			user.user_id = this.users.Count + 1;
			user.guid = form["guid"];
			this.users.Add(user);
			reply["result"] = 1;
			return reply;
		}

		if (path == "/api/login")
		{
			GameUser user = Find(form["guid"], null);
			if (user == null)
			{
				reply["err_cd"] = ERR_NOT_REGISTERED;
				return reply;
			}
			user.logins++;
			user.sess = Guid.NewGuid().ToString("N");
			user.ott = this.random.Next(1, 1000000);
			reply["result"] = 1;
			reply["user_id"] = user.user_id;
			reply["sess"] = user.sess;
			reply["ott"] = user.ott;
			return reply;
		}

		GameUser player = Find(null, form["sess"]);
		if (player == null || form["ott"] != player.ott.ToString())
		{
			reply["err_cd"] = ERR_BAD_SESSION;
			return reply;
		}
		player.ott = this.random.Next(1, 1000000);
		reply["ott"] = player.ott;
		reply["result"] = 1;

		if (path == "/api/gamehome")
		{
			Dictionary<string, string> banner = new Dictionary<string, string>();
			banner["banner_img"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.address + "cdn/banner.png"));
			banner["banner_link"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.address));
			reply["announce"] = this.announcements;
			reply["banner"] = banner;
		}
		else if (path == "/api/set_goal")
		{
			player.goals++;
		}
		else if (path == "/api/set_have_album")
		{
			player.have_album = int.Parse(form["have_album"]);
		}
		else if (path == "/api/set_tap_cnt")
		{
			int count;
			player.taps.TryGetValue(form["type_cd"], out count);
			player.taps[form["type_cd"]] = count + int.Parse(form["cnt"]);
		}
		else if (path == "/api/set_receipt_gp" || path == "/api/set_receipt_as")
		{
			// The store stand-in: every receipt is kept and answered unpaid.
			player.receipts.Add(form["signed_data"] ?? form["receipt"]);
			if (form["signature"] != null)
			{
				player.receipts.Add(form["signature"]);
			}
			reply["result"] = 0;
			reply["err_cd"] = ERR_UNPAID;
		}
		return reply;
	}

	GameUser Find(string guid, string sess)
	{
		foreach (GameUser user in this.users)
		{
			if ((guid != null && user.guid == guid) || (sess != null && sess != string.Empty && user.sess == sess))
			{
				return user;
			}
		}
		return null;
	}
}
