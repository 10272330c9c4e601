using Gallefen.Apps.FastBuy;
using System;
using System.Windows.Forms;

internal class Class9
{
	public static void smethod_0(string string_0)
	{
		MessageBox.Show(string_0, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
	}

	public static void smethod_3(Exception exception_0)
	{
		Logger.Instance.Write(exception_0);
	}
}
