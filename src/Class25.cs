using System.Windows.Forms;

internal class Class25
{
	// The obfuscated build hides this string; nothing is decoded here: it is the program's
	// product name, taken from the assembly.
	public static string sAaleLnfe2 => Application.ProductName;
}
