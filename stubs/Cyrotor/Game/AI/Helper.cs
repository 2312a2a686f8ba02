// Stand-in for the AI module's JSON answers: a response body with the requested objects, or an error body.
namespace Cyrotor.AI.Common.Json
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using Newtonsoft.Json;

	public static class Helper
	{
		public static void SerializeErrorResponseToStream(JsonSerializer serializer, TextWriter writer, string message, int status, IEnumerable<object> detail)
		{
			Dictionary<string, object> error = new Dictionary<string, object>();
			error.Add("message", message);
			error.Add("status", status);
			error.Add("detail", detail != null ? new List<object>(detail) : null);
			Helper.Write(serializer, writer, error);
		}

		public static void SerializeResponseToStream(JsonSerializer serializer, TextWriter writer, IEnumerable<object> objects)
		{
			Helper.Write(serializer, writer, objects);
		}

		// The body is built whole before it reaches the writer, so a failed serialization leaves nothing half-written.
		private static void Write(JsonSerializer serializer, TextWriter writer, object value)
		{
			StringWriter buffer = new StringWriter(CultureInfo.InvariantCulture);
			serializer.Serialize(buffer, value);
			writer.Write(buffer.ToString());
			writer.Flush();
		}
	}
}
