using LitJson;

/// <summary>
/// Takes a reply's JSON; the default path passes null on any error.
/// </summary>
public delegate void HTTPCallback(JsonData json);
