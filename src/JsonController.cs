using System;
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// The JSON serializer the answers to the AI are written with.
/// </summary>
public class JsonController
{
	public JsonController()
	{
		this.JsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new JsonController.AnswerContractResolver(),
			// An entity a member points at is written as its GUID, the object that holds it too.
			ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
			Converters = { new JsonController.GameValueConverter() }
		});
	}

	public JsonSerializer JsonSerializer { get; set; }

	// An object asked for is written with its plain values; the game entities it points at are
	// written as their GUIDs, and the rest of the game it reaches is left out.
	private class AnswerContractResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
			if (typeof(IGameEntity).IsAssignableFrom(type))
			{
				property.Converter = new JsonController.GameValueConverter();
			}
			else if (!type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(decimal) && type != typeof(StaticString) && type != typeof(GameEntityGUID))
			{
				property.Ignored = true;
			}
			return property;
		}
	}

	// Names are written as text, GUIDs and the game entities a member points at as numbers.
	private class GameValueConverter : JsonConverter
	{
		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(StaticString) || objectType == typeof(GameEntityGUID);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			IGameEntity gameEntity = value as IGameEntity;
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value is StaticString)
			{
				writer.WriteValue(value.ToString());
			}
			else
			{
				writer.WriteValue((ulong)((gameEntity != null) ? gameEntity.GUID : (GameEntityGUID)value));
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
