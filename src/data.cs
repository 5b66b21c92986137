// The queries that Communicate signs and posts, and the replies that it reads.
// JsonMapper.ToJson writes the fields in the order declared here, and makeChksum signs that text.

public class DataResistQuery
{
	public string guid;
	public int platform_id;
	public string version;
}

public class DataResistResult
{
	public int result;
	public int err_cd;
	public string cs;
}

public class DataLoginQuery
{
	public string guid;
	public string version;
	public int intelligence;
}

public class DataLoginResult
{
	public int user_id;
	public int result;
	public int err_cd;
	public string sess;
	public int ott;
	public string cs;
}

public class DataGamehomeQuery
{
	public string sess;
	public int ott;
	public string version;
}

public class DataSetGoalQuery
{
	public string sess;
	public int ott;
	public string version;
}

public class DataSetHaveAlbumQuery
{
	public string sess;
	public int ott;
	public string version;
	public int have_album;
}

public class DataSetTapCntQuery
{
	public string sess;
	public int ott;
	public string version;
	public string type_cd;
	public int cnt;
}

public class DataSavePurchaseAndroidQuery
{
	public string sess;
	public int ott;
	public string signed_data;
	public string signature;
	public string version;
}

public class DataSavePurchaseIphoneQuery
{
	public string sess;
	public int ott;
	public string receipt;
	public string version;
}

public class DataSavePurchaseResult
{
	public int ott;
	public string cs;
}
