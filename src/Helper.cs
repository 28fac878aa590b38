/*
 * Formats a byte array as uppercase two-digit hex values joined by commas in brackets: {1, 171}
 * gives "[01,AB]", an empty array "[]".
 */
using System.Text;

namespace WelnoLin
{
	public static class Helper
	{
		public static string ByteArrayToString(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[");
			for (int pos = 0; pos < bytes.Length; pos++)
			{
				sb.Append(string.Format("{0:X2}", bytes[pos]));
				if (pos < bytes.Length - 1)
				{
					sb.Append(",");
				}
			}
			sb.Append("]");
			return sb.ToString();
		}
	}
}
