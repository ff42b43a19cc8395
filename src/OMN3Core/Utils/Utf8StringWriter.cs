using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace OMN3Core.Utils
{
	/// <summary>
	/// StringWriter reports UTF-16 by default. Reporting UTF-8 makes XML written through it declare
	/// encoding="utf-8".
	/// </summary>
	public sealed class Utf8StringWriter : StringWriter
	{
		public override Encoding Encoding => Encoding.UTF8;
	}
}
