using System;
using System.Text;

namespace RENVATRA.IO
{
	public static class PathUtilities
	{
		static public string URLToPath(string url)
		{
			// Lowercasing comes before decoding, so "%3B" becomes "%3b" and matches the lowercase
			// cases below.
			url = url.ToLower();
			url = url.Replace("file:", "");
			url = url.Replace("/", "\\");
			url = url.TrimStart(new char[]{'\\'});

			StringBuilder output = new StringBuilder("", url.Length);
			string special = "";
			for(int i = 0; i < url.Length; i++)
			{
				if(url[i] != '%')
				{
					output.Append(url[i]);
					continue;
				}
				// Each '%' needs two characters after it, or Substring throws
				// ArgumentOutOfRangeException. Adding 2 to i moves the loop past the code.
				special = url.Substring(i+1, 2);
				i += 2;
				// A code not listed here adds nothing, so "%41" drops all three characters.
				switch(special)
				{
					case "20":
						output.Append(" ");
						break;
					case "3b":
						output.Append(";");
						break;
					case "2f":
						output.Append("/");
						break;
					case "3f":
						output.Append("?");
						break;
					case "3a":
						output.Append(":");
						break;
					case "40":
						output.Append("@");
						break;
					case "3d":
						output.Append("=");
						break;
					case "26":
						output.Append("&");
						break;
					case "3c":
						output.Append("<");
						break;
					case "3e":
						output.Append(">");
						break;
					case "22":
						output.Append("\"");
						break;
					case "23":
						output.Append("#");
						break;
					case "25":
						output.Append("%");
						break;
					case "7b":
						output.Append("{");
						break;
					case "7d":
						output.Append("}");
						break;
					case "7c":
						output.Append("|");
						break;
					case "5c":
						output.Append("\\");
						break;
					case "5e":
						output.Append("^");
						break;
					case "7e":
						output.Append("~");
						break;
					case "5b":
						output.Append("[");
						break;
					case "5d":
						output.Append("]");
						break;
					case "60":
						output.Append("`");
						break;
				}
			}
			return output.ToString();
		}
		public static string PathToURL(string path)
		{
			StringBuilder output = new StringBuilder("file:///");
			for(int i = 0; i < path.Length; i++)
			{
				switch(path[i])
				{
					case '\\':
						output.Append("/");
						break;
					case ' ':
						output.Append("%20");
						break;
					case ';':
						output.Append("%3b");
						break;
					case '?':
						output.Append("%3f");
						break;
					case '@':
						output.Append("%40");
						break;
					case '=':
						output.Append("%3d");
						break;
					case '&':
						output.Append("%26");
						break;
					case '<':
						output.Append("%3c");
						break;
					case '>':
						output.Append("%3e");
						break;
					case '"':
						output.Append("%22");
						break;
					case '#':
						output.Append("%23");
						break;
					case '{':
						output.Append("%7b");
						break;
					case '}':
						output.Append("%7d");
						break;
					case '|':
						output.Append("%7c");
						break;
					case '^':
						output.Append("%5e");
						break;
					case '~':
						output.Append("%7e");
						break;
					case '[':
						// The brackets are encoded with uppercase hex, but URLToPath lowercases
						// before decoding, so it still decodes them.
						output.Append("%5B");
						break;
					case ']':
						output.Append("%5D");
						break;
					case '`':
						output.Append("%60");
						break;
					default:
						output.Append(path[i]);
						break;
				}
			}
			return output.ToString();
		}
	}
}
