using UnityEngine;
using System.Collections;
using System;
using System.IO;
using LitJson;
using System.Security.Cryptography;
using System.Text;

public class Communicate {
	static string ipAddress { get { return Environment.GetEnvironmentVariable("GAME_SERVER") ?? "203.0.113.10"; } }

	const int ANNOUNCE_LIST_LENGTH = 8;

	string bannerURL = string.Empty;
	string bannerLink = string.Empty;

	const string DEFAULT_ANNOUNCE = "映画公式サイトで上映劇場情報が確認できます";

	GameObject commObj;

	string version;

	string cs;
	string sess;
	int ott;
	
	int result;
	int err_cd;

	DateTime sessTime;

	string guid;
	int user_id;

	string[] announceList;

	public bool GetContentsFinish;

	public Communicate()
	{
		announceList = new string[ANNOUNCE_LIST_LENGTH];

		for ( int i = 0; i < ANNOUNCE_LIST_LENGTH; i++)
		{
			announceList[i] = string.Empty;
		}
		
		version = "1.0.0";
		
		this.cs = string.Empty;
		this.sess = string.Empty;
		this.ott = 0;

		this.sessTime = DateTime.Now;
		this.sessTime = this.sessTime.AddHours(-24);
		
		this.result = 0;
		this.err_cd = 0;
		
		this.guid = string.Empty;
	}
	
	public string GetBannerURL()
	{
		return bannerURL;
	}

	public string GetBannerLink()
	{
		return bannerLink;
	}

	public int GetAnnounceListLength()
	{
		return ANNOUNCE_LIST_LENGTH;
	}
	
	public int GetUserID()
	{
		return user_id;
	}
	
	public int GetErrCd()
	{
		return this.err_cd;
	}
	
	public string GetGuid()
	{
		return this.guid;
	}

	public int GetResult()
	{
		return this.result;
	}
	
	public void SetCollider(bool enable)
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		if (uiRoot == null)
		{
			return;
		}
		
		Transform collider = uiRoot.transform.FindChild("Collider");
		if (collider == null)
		{
			return;
		}
		
		collider.gameObject.SetActive(enable);
	}
	
	public void Init()
	{
		if (commObj == null)
		{
			commObj = new GameObject("Communicate");
		}
	}
	
	public IEnumerator Resist()
	{
		int platform_id = 0;
		
		#if UNITY_EDITOR
		platform_id = 0;
		#elif UNITY_ANDROID
		platform_id = 2;
		#elif UNITY_IPHONE
		platform_id = 1;
		#endif
		
		this.result = 0;
		this.err_cd = 0;
		
		string urlResist = "http://" + ipAddress + "/api/regist";
		
		WWWForm wwwForm = new WWWForm();
		
		this.guid = System.Guid.NewGuid().ToString();
		
		wwwForm.AddField( "guid", this.guid );
		wwwForm.AddField( "platform_id", platform_id );
		wwwForm.AddField( "version", version );
		
		DataResistQuery queryObject = new DataResistQuery();
		queryObject.guid = this.guid;
		queryObject.platform_id = platform_id;
		queryObject.version = version;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwForm.AddField( "cs", makeChksum(jsonQuery) );
		
		WWW gettext = new WWW( urlResist, wwwForm );
		yield return gettext;
		
		DataResistResult data = JsonMapper.ToObject<DataResistResult>(gettext.text);
		
		this.result = data.result;
		this.err_cd = data.err_cd;
		this.cs = data.cs;
		
		if (data.result == 1 || (data.result == 0 && data.err_cd == 40002))
		{
			PlayerPrefs.SetString("guid", this.guid);
		}
	}
	
	public void LoginForce()
	{
		this.sess = string.Empty;
	}
	
	public IEnumerator Login()
	{
		int intelligence = 0;
		
		this.result = 0;
		this.err_cd = 0;
		
		if (!string.IsNullOrEmpty(this.sess)
		    &&
		    this.sessTime.AddMinutes(30) > DateTime.Now)
		{
			this.result = 1;
			yield break;
			
		}
		
		string urlLogin = "http://" + ipAddress + "/api/login";
		
		WWWForm wwwFormLogin = new WWWForm();
		
		wwwFormLogin.AddField( "guid", PlayerPrefs.GetString("guid") );
		wwwFormLogin.AddField( "version", version );
		wwwFormLogin.AddField( "intelligence", intelligence );
		
		DataLoginQuery queryObject = new DataLoginQuery();
		queryObject.guid = PlayerPrefs.GetString("guid");
		queryObject.version = version;
		queryObject.intelligence = intelligence;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwFormLogin.AddField( "cs", makeChksum(jsonQuery) );
		
		WWW gettext = new WWW( urlLogin, wwwFormLogin );
		yield return gettext;
		
		DataLoginResult dataLoginResult = JsonMapper.ToObject<DataLoginResult>(gettext.text);
		
		this.user_id = dataLoginResult.user_id;
		this.result = dataLoginResult.result;
		this.err_cd = dataLoginResult.err_cd;
		this.sess = dataLoginResult.sess;
		this.ott = dataLoginResult.ott;
		this.cs = dataLoginResult.cs;
		
		if (this.result == 1)
		{
			this.sessTime = DateTime.Now;
		}
		
	}
	
	public string GetAnnounce(int index)
	{
		if (index < 0 || index >= ANNOUNCE_LIST_LENGTH)
			return DEFAULT_ANNOUNCE;

		return announceList[index];
	}

	public IEnumerator Gamehome()
	{
		this.result = 0;
		this.err_cd = 0;

		for ( int i = 0; i < ANNOUNCE_LIST_LENGTH; i++)
		{
			announceList[i] = string.Empty;
		}

		announceList[0] = DEFAULT_ANNOUNCE;

		string url = "http://" + ipAddress + "/api/gamehome";

		WWWForm wwwForm = new WWWForm();

		wwwForm.AddField( "sess", this.sess );
		wwwForm.AddField( "ott", this.ott );
		wwwForm.AddField( "version", version );

		DataGamehomeQuery queryObject = new DataGamehomeQuery();
		queryObject.sess = this.sess;
		queryObject.ott = this.ott;
		queryObject.version = version;
		string jsonQuery = JsonMapper.ToJson(queryObject);

		wwwForm.AddField( "cs", makeChksum(jsonQuery) );

		WWW gettext = new WWW( url, wwwForm );
		yield return gettext;

		JsonData data = JsonMapper.ToObject(gettext.text);

		this.result = int.Parse(data["result"].ToString());

		if (data["result"].ToString() == "1")
		{
			for (int i = 0; i < data["announce"].Count; i++)
			{
				if (i >= ANNOUNCE_LIST_LENGTH)
					break;

				Debug.Log("announce" + i + ":" + data["announce"][i]);

				announceList[i] = data["announce"][i].ToString();
			}

			int bannerNum = UnityEngine.Random.Range (0, 2);

			if (bannerNum == 0)
			{
				//offlineのバナーをロード
				bannerURL = "http://203.0.113.20/cdn/banner" + UnityEngine.Random.Range(1,4) + ".png";
				bannerLink = "http://www.banner-sponsor.example";
			}
			else
			{
				//サーバー側のバナーをロード
				JSONObject json = new JSONObject( gettext.text, -2, false, false );
				JSONObject jsonBanner = json.GetField( "banner" );
				bannerURL = System.Text.Encoding.UTF8.GetString (System.Convert.FromBase64String (jsonBanner.GetField("banner_img").str));
				bannerLink = System.Text.Encoding.UTF8.GetString (System.Convert.FromBase64String (jsonBanner.GetField("banner_link").str));
				Debug.Log("From Server");
			}
		}
		else
		{
			this.err_cd = int.Parse(data["err_cd"].ToString());
		}

		this.ott = int.Parse(data["ott"].ToString());
		this.cs = data["cs"].ToString();

		Debug.Log ("Gamehome End");
	}
	
	public IEnumerator SetGoal()
	{
		string url = "http://" + ipAddress + "/api/set_goal";
		
		WWWForm wwwForm = new WWWForm();
		
		wwwForm.AddField( "sess", this.sess );
		wwwForm.AddField( "ott", this.ott );
		wwwForm.AddField( "version", version );
		
		DataSetGoalQuery queryObject = new DataSetGoalQuery();
		queryObject.sess = this.sess;
		queryObject.ott = this.ott;
		queryObject.version = version;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwForm.AddField( "cs", makeChksum(jsonQuery) );
		
		WWW gettext = new WWW( url, wwwForm );
		yield return gettext;
		
		JsonData data = JsonMapper.ToObject(gettext.text);
		
		if (data["result"].ToString() == "0")
		{

		}
		
		this.ott = int.Parse(data["ott"].ToString());
		this.cs = data["cs"].ToString();
	}

	public IEnumerator SetHaveAlbum( int albumCount )
	{
		string url = "http://" + ipAddress + "/api/set_have_album";
		
		WWWForm wwwForm = new WWWForm();
		
		wwwForm.AddField( "sess", this.sess );
		wwwForm.AddField( "ott", this.ott );
		wwwForm.AddField( "version", version );
		wwwForm.AddField( "have_album", albumCount );
		
		DataSetHaveAlbumQuery queryObject = new DataSetHaveAlbumQuery();
		queryObject.sess = this.sess;
		queryObject.ott = this.ott;
		queryObject.version = version;
		queryObject.have_album = albumCount;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwForm.AddField( "cs", makeChksum(jsonQuery) );
		
		WWW gettext = new WWW( url, wwwForm );
		yield return gettext;
		
		JsonData data = JsonMapper.ToObject(gettext.text);
		
		if (data["result"].ToString() == "0")
		{

		}
		
		this.ott = int.Parse(data["ott"].ToString());
		this.cs = data["cs"].ToString();
	}

	public IEnumerator SetTapCount(string type_cd)
	{
		string url = "http://" + ipAddress + "/api/set_tap_cnt";
		
		WWWForm wwwForm = new WWWForm();
		
		wwwForm.AddField( "sess", this.sess );
		wwwForm.AddField( "ott", this.ott );
		wwwForm.AddField( "version", version );
		wwwForm.AddField( "type_cd", type_cd );
		wwwForm.AddField( "cnt", 1 );
		
		DataSetTapCntQuery queryObject = new DataSetTapCntQuery();
		queryObject.sess = this.sess;
		queryObject.ott = this.ott;
		queryObject.version = version;
		queryObject.type_cd = type_cd;
		queryObject.cnt = 1;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwForm.AddField( "cs", makeChksum(jsonQuery) );
		
		WWW gettext = new WWW( url, wwwForm );
		yield return gettext;
		
		JsonData data = JsonMapper.ToObject(gettext.text);
		
		if (data["result"].ToString() == "0")
		{
			
		}
		
		this.ott = int.Parse(data["ott"].ToString());
		this.cs = data["cs"].ToString();
	}
	
	public IEnumerator SavePurchaseAndroid(string saveOriginalJson, string saveSignature)
	{
		WWWForm wwwFormPurchase = new WWWForm();
		
		wwwFormPurchase.AddField( "sess", this.sess );
		wwwFormPurchase.AddField( "ott", this.ott );
		wwwFormPurchase.AddField( "signed_data", saveOriginalJson );
		wwwFormPurchase.AddField( "signature", saveSignature );
		wwwFormPurchase.AddField( "version", version );
		
		
		DataSavePurchaseAndroidQuery queryObject = new DataSavePurchaseAndroidQuery();
		queryObject.sess = this.sess;
		queryObject.ott = this.ott;
		queryObject.signed_data = saveOriginalJson;
		queryObject.signature = saveSignature;
		queryObject.version = version;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwFormPurchase.AddField( "cs", makeChksum(jsonQuery) );
		
		
		string urlSavePurchase = "http://" + ipAddress + "/api/set_receipt_gp";
		WWW gettext = new WWW( urlSavePurchase, wwwFormPurchase );
		yield return gettext;
		
		DataSavePurchaseResult dataSavePurchaseResult = JsonMapper.ToObject<DataSavePurchaseResult>(gettext.text);
		
		this.ott = dataSavePurchaseResult.ott;
		this.cs = dataSavePurchaseResult.cs;
	}

	public IEnumerator SavePurchaseIphone(string receipt)
	{
		WWWForm wwwFormPurchase = new WWWForm();
		
		wwwFormPurchase.AddField( "sess", this.sess );
		wwwFormPurchase.AddField( "ott", this.ott );
		wwwFormPurchase.AddField( "receipt", receipt );
		wwwFormPurchase.AddField( "version", version );

		DataSavePurchaseIphoneQuery queryObject = new DataSavePurchaseIphoneQuery();
		queryObject.sess = this.sess;
		queryObject.ott = this.ott;
		queryObject.receipt = receipt;
		queryObject.version = version;
		string jsonQuery = JsonMapper.ToJson(queryObject);
		
		wwwFormPurchase.AddField( "cs", makeChksum(jsonQuery) );
		
		
		string urlSavePurchase = "http://" + ipAddress + "/api/set_receipt_as";
		WWW gettext = new WWW( urlSavePurchase, wwwFormPurchase );
		yield return gettext;
		
		DataSavePurchaseResult dataSavePurchaseResult = JsonMapper.ToObject<DataSavePurchaseResult>(gettext.text);
		
		this.ott = dataSavePurchaseResult.ott;
		this.cs = dataSavePurchaseResult.cs;
	}

	public bool diffChksum(string str_encoded_json, string user_posted_csum) {
		bool result = false;
		
		if( user_posted_csum.Length < 8 ){
			return result;
		}
		
		int xor_key = 0x4801;
		int sig_key2 = 13;
		int sig_key3 = 0x25F5;
		int jsonlength = str_encoded_json.Length;
		int temp1 = 0;
		char[] jsontemp = str_encoded_json.ToCharArray();
		
		for(int i = 0; i < jsonlength; i++) {
			temp1 = temp1 + jsontemp[i];
		}
		
		temp1 = temp1 ^ xor_key;
		
		char[] csumtemp = user_posted_csum.ToCharArray();
		string hex = "0123456789ABCDEF";

		temp1 = temp1 + ( hex.IndexOf(csumtemp[0]) * 0x10 + hex.IndexOf(csumtemp[6]) ) * sig_key2 + sig_key3;
		temp1 = temp1 & 0xffff;

		int temp2 = hex.IndexOf(csumtemp[1]) * 0x1000 + hex.IndexOf(csumtemp[2]) * 0x100 + hex.IndexOf(csumtemp[3]) * 0x10 + hex.IndexOf(csumtemp[4]);
		
		if (temp2 == temp1) {
			result = true;
		}
		
		return result;
	}
	
	private string makeChksum(string str_encoded_json) {
		int xor_key = 0x4801;
		int sig_key2 = 11;
		int sig_key3 = 0x2327;
		int rand1 = UnityEngine.Random.Range( 0, 65536 );
		int rand2 = UnityEngine.Random.Range( 0, 65536 );
		int jsonlength = str_encoded_json.Length;
		int temp1 = 0;
		char[] jsontemp = str_encoded_json.ToCharArray();
	
		for(int i=0; i<jsonlength; i++) {
			temp1 = temp1 + jsontemp[i];
		}

		temp1 = temp1 ^ xor_key;
		temp1 = temp1 + ((rand1 & 0xff) * sig_key2 + sig_key3 );
		temp1 = temp1 & 0xffff ;
		int temp2 = ((rand2 & 0xf0) << 4 );
		temp2 = temp2 | (rand2 & 0xf);
		temp2 = temp2 | ((rand1 & 0xf0) << 24 );
		temp2 = temp2 | ((rand1 & 0xf) << 4 );
		temp2 = temp2 | (temp1 << 12 );
		string str_csum = temp2.ToString("X8");
		return str_csum;
	}

	public IEnumerator GetContents(string url)
	{
		// WWWオブジェクトの作成と、ダウンロード開始
		WWW www = new WWW(url);
		while (!www.isDone)
		{
			// 進捗度合いをコンソールに表示
			Debug.Log(Mathf.CeilToInt(www.progress * 100));
			yield return null;
		}

		// エラーが起こっていたら
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("DL Error");
			Debug.Log(www.error);
		}
		else
		{
			Debug.Log("DL Succeed !");
			File.WriteAllBytes(Application.persistentDataPath + "/" + Path.GetFileName(www.url), www.bytes);
			Debug.Log("Download End");

			// 取得完了をセーブ
			PlayerPrefs.SetInt(url, 1);
		}

		GetContentsFinish = true;
	}
}
