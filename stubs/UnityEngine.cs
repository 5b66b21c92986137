// Plain stand-in for the Unity engine, which can't be had here: only what communicate.cs and the start (example/) call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class GameObject
	{
		internal static List<GameObject> all = new List<GameObject>();

		public string name;
		public Transform transform;
		public bool activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			this.transform = new Transform();
			this.transform.gameObject = this;
			all.Add(this);
		}

		/// <summary>
		/// Unity's GameObject.Find returns only active objects, while this stub also returns
		/// inactive ones and matches only the whole name.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject gameObject in all)
			{
				if (gameObject.name == name)
				{
					return gameObject;
				}
			}
			return null;
		}

		public void SetActive(bool value)
		{
			this.activeSelf = value;
		}
	}

	public class Transform
	{
		public GameObject gameObject;
		public Transform parent;

		public Transform FindChild(string name)
		{
			foreach (GameObject child in GameObject.all)
			{
				if (child.transform.parent == this && child.name == name)
				{
					return child.transform;
				}
			}
			return null;
		}
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			this.fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}

	// Sends its request in the constructor and is done when it returns.
	public class WWW
	{
		static HttpClient client = new HttpClient();

		public string url;
		public string text = string.Empty;
		public byte[] bytes = new byte[0];
		public string error;
		public bool isDone = true;
		public float progress = 1;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			try
			{
				HttpResponseMessage response;
				if (form == null)
				{
					response = client.GetAsync(url).GetAwaiter().GetResult();
				}
				else
				{
					response = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).GetAwaiter().GetResult();
				}
				this.bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				this.text = Encoding.UTF8.GetString(this.bytes);
				if (!response.IsSuccessStatusCode)
				{
					this.error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				this.error = e.Message;
			}
		}
	}

	// Kept in memory while the program runs.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values = new Dictionary<string, string>();

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static string GetString(string key)
		{
			string value;
			if (values.TryGetValue(key, out value))
			{
				return value;
			}
			return string.Empty;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = value.ToString();
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Mathf
	{
		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			// Unity gives a folder for each application. This stub gives one temp folder that
			// every run shares, and it creates that folder on each read.
			get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "persistentDataPath")).FullName; }
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}
}
