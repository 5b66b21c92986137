// Replacement for the JSONObject library: only what communicate.cs calls, handed on to LitJson.
using LitJson;

public class JSONObject
{
	JsonData data;

	public string str;

	public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict) : this(JsonMapper.ToObject(text))
	{
	}

	JSONObject(JsonData data)
	{
		this.data = data;
		if (data != null && data.IsString)
		{
			this.str = (string)data;
		}
	}

	public JSONObject GetField(string name)
	{
		if (this.data == null || !this.data.IsObject || !this.data.ContainsKey(name))
		{
			return null;
		}
		return new JSONObject(this.data[name]);
	}
}
