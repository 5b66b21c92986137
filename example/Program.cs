// The start: it stands in for the Unity scene that owns Communicate and runs its coroutines.
// One public call of Communicate a line of standard input, its arguments after it: SetHaveAlbum 3
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public class Program
{
	public static void Main()
	{
		GameObject uiRoot = new GameObject("UI Root");
		GameObject collider = new GameObject("Collider");
		collider.transform.parent = uiRoot.transform;

		Communicate communicate = new Communicate();
		communicate.Init();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			MethodInfo method = typeof(Communicate).GetMethod(words[0]);
			if (method == null)
			{
				Console.WriteLine("Communicate has no method " + words[0]);
				continue;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				arguments[i] = Convert.ChangeType(words[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
			}
			object value = method.Invoke(communicate, arguments);
			IEnumerator coroutine = value as IEnumerator;
			if (coroutine != null)
			{
				while (coroutine.MoveNext())
				{
				}
			}
			else if (method.ReturnType != typeof(void))
			{
				Console.WriteLine(value);
			}
			if (method.Name == "SetCollider")
			{
				Console.WriteLine("Collider active: " + collider.activeSelf);
			}
		}
	}
}
