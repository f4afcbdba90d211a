// LitJson's JsonException: thrown when a text is not a JSON object or array.
using System;

namespace LitJson
{
	public class JsonException : Exception
	{
		public JsonException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
