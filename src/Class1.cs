using Gallefen.Apps.JD;
using System.Collections;
using System.Collections.Generic;

internal class Class1 : JDWeb
{
	internal class Class4
	{
		private string string_0;

		private string string_1;

		public Class4(string string_2, string string_3)
		{
			string_0 = string_2;
			string_1 = string_3;
		}

		public string anvwfPqdWf()
		{
			return string_0;
		}

		public override string ToString()
		{
			return string_1;
		}
	}

	internal class Class3
	{
		private string string_0;

		public Class3(string string_1)
		{
			string_0 = string_1;
		}

		public string method_0()
		{
			return string_0;
		}

		public override string ToString()
		{
			return string_0;
		}
	}

	public Class4[] method_13()
	{
		List<Class4> list = new List<Class4>();
		foreach (Dictionary<string, object> item in (IEnumerable)Post(Browser, "http://trade.jd.com/dynamic/pickup/getPickSites.action")["sites"])
		{
			list.Add(new Class4((string)item["id"], (string)item["name"]));
		}
		return list.ToArray();
	}

	public Class3[] method_14(Class4 class4_0)
	{
		List<Class3> list = new List<Class3>();
		foreach (string item in (IEnumerable)Post(Browser, "http://trade.jd.com/dynamic/pickup/getPickDates.action", "siteId", class4_0.anvwfPqdWf())["dates"])
		{
			list.Add(new Class3(item));
		}
		return list.ToArray();
	}
}
