/*
 * Pins down how the game's LitJson reads and writes JSON. The parsed tree keeps keys in source
 * order, and numbers become Int, Long or Double by size and form. Explicit casts demand the exact
 * stored type, while JsonUtils converts between types and returns defaults for absent keys. Each
 * test either parses text with JsonMapper.ToObject or builds a tree in code, then checks it
 * through both the raw indexers and the JsonUtils helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using Xunit;

public class LitJsonTests
{
	[Fact]
	public void ReadsNestedObjectsAndArraysAsTheServerSendsThem()
	{
		JsonData json = JsonMapper.ToObject("{\"ret\":0,\"data\":{\"stealInfo\":[{\"uid\":\"7\",\"money\":1200},{\"uid\":\"8\",\"money\":0}],\"siteuid\":\"abc\",\"price\":[[1,2],[3,4]]}}");
		JsonData data = json["data"];
		// A default of int.MinValue would show if the key were missed, so 0 proves ret was read.
		Assert.Equal(0, JsonUtils.GetInt(json, "ret", int.MinValue));
		Assert.Equal(new[] { "stealInfo", "siteuid", "price" }, data.Keys);
		Assert.Equal(2, data["stealInfo"].Count);
		Assert.Equal("8", (string)data["stealInfo"][1]["uid"]);
		Assert.Equal(1200, JsonUtils.GetInt(JsonUtils.GetArray(data, "stealInfo")[0], "money"));
		Assert.Equal(3, JsonUtils.ToInt(data["price"][1][0]));
		// An integer index on an object picks the member by position: index 1 is siteuid, the
		// second key.
		Assert.Equal("abc", data[1].ToString());
	}

	[Theory]
	[InlineData("hello")]
	[InlineData("123")]
	[InlineData("{\"msg\":")]
	public void TextThatIsNoObjectOrArrayThrowsJsonException(string text)
	{
		// The cut-off object throws too, so a truncated reply surfaces as JsonException.
		Assert.Throws<JsonException>(() => JsonMapper.ToObject(text));
	}

	[Theory]
	[InlineData("7", JsonType.Int)]
	[InlineData("-2147483648", JsonType.Int)]
	[InlineData("2147483648", JsonType.Long)]
	[InlineData("1496300000123", JsonType.Long)]
	[InlineData("2.0", JsonType.Double)]
	[InlineData("1e3", JsonType.Double)]
	public void NumbersAreTypedBySizeAndForm(string number, JsonType type)
	{
		JsonData value = JsonMapper.ToObject("{\"n\":" + number + "}")["n"];
		Assert.Equal(type, value.GetJsonType());
		Assert.Equal(double.Parse(number, CultureInfo.InvariantCulture), JsonUtils.ToDouble(value));
	}

	[Fact]
	public void CastsNeedTheExactTypeWhileJsonUtilsConverts()
	{
		JsonData json = JsonMapper.ToObject("{\"id\":7,\"money\":3000000000,\"rate\":0.5,\"name\":\"12\",\"vip\":true}");
		Assert.Throws<InvalidCastException>(() => (string)json["id"]);
		Assert.Throws<InvalidCastException>(() => (int)json["name"]);
		// Even a widening cast fails, so code that may meet either size has to go through GetLong.
		Assert.Throws<InvalidCastException>(() => (long)json["id"]);
		Assert.Equal("7", JsonUtils.GetString(json, "id"));
		Assert.Equal(12, JsonUtils.GetInt(json, "name"));
		Assert.Equal(7L, JsonUtils.GetLong(json, "id"));
		Assert.Equal(3000000000L, JsonUtils.GetLong(json, "money"));
		Assert.Equal(0.5, JsonUtils.GetDouble(json, "rate"));
		Assert.True(JsonUtils.GetBool(json, "vip"));
	}

	[Fact]
	public void AbsentKeyReadsAsTheCallersExpect()
	{
		JsonData json = JsonMapper.ToObject("{\"ret\":0,\"planet\":null}");
		Assert.False(json.Keys.Contains("data"));
		Assert.Throws<KeyNotFoundException>(() => json["data"]);
		Assert.Equal(-1, JsonUtils.GetInt(json, "data", -1));
		Assert.Equal("none", JsonUtils.GetString(json, "data", "none"));
		Assert.Null(JsonUtils.GetJson(json, "data"));
		Assert.Empty(JsonUtils.GetArray(json, "data"));
		Assert.True(json.Keys.Contains("planet"));
		// A key present with a null value reads as null instead of throwing, unlike the absent key
		// above.
		Assert.Null(json["planet"]);
		// Empty text gives a tree that takes lookups and defaults, unlike the non-JSON texts that
		// throw.
		JsonData empty = JsonMapper.ToObject("");
		Assert.Equal(5, JsonUtils.GetInt(empty, "ret", 5));
		Assert.False(empty.Keys.Contains("_d"));
	}

	[Fact]
	public void ToJsonOfATreeBuiltInCodeReadsBackTheSame()
	{
		JsonData local = new JsonData();
		local["money"] = 50000L;
		local["guide"] = 1;
		local["name"] = "船长 \"Jack\"\n";
		local["vip"] = false;
		local["hp"] = 1f;
		JsonData buildings = new JsonData();
		buildings.SetJsonType(JsonType.Array);
		JsonData building = new JsonData();
		building["lv"] = 2;
		buildings.Add(building);
		local["building"] = buildings;
		JsonData list = new JsonData();
		list.SetJsonType(JsonType.Array);
		local["list"] = list;
		// Reassigning an existing key keeps its first place, so guide stays second in the Keys
		// check below.
		local["guide"] = 2;
		string text = local.ToJson();
		JsonData back = JsonMapper.ToObject(text);
		// Writing the parsed copy again must give the same text, so the escaped quote, newline and
		// non-ASCII name survive the round trip.
		Assert.Equal(text, JsonMapper.ToJson(back));
		Assert.Equal(new[] { "money", "guide", "name", "vip", "hp", "building", "list" }, back.Keys);
		Assert.Equal(50000L, JsonUtils.GetLong(back, "money"));
		Assert.Equal(2, (int)back["guide"]);
		Assert.Equal("船长 \"Jack\"\n", (string)back["name"]);
		Assert.False((bool)back["vip"]);
		Assert.Equal(1.0, (double)back["hp"]);
		Assert.Equal(2, (int)back["building"][0]["lv"]);
		Assert.True(back["list"].IsArray);
		Assert.Equal(0, back["list"].Count);
	}
}
