/*
 * Defines the JSON messages exchanged with the geometry server: an action code plus a list of
 * collaborative geometries. Outgoing messages are serialized by reflection over the two
 * properties. Incoming messages are parsed field by field from the payload array into CollabGeom
 * objects, with colors read from "R,G,B" text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CollaborativeGeometry
{
  /// <summary>
  /// The explicit values matter because Newtonsoft writes enums as these integers by default.
  /// Example: GetAll is sent as 5.
  /// </summary>
  public enum MessageType
  {
    Create = 1,
    Update = 2,
    Delete = 3,
    Get = 4,
    GetAll = 5,
    Response = 6
  }

  class MessageBase
  {
    public MessageType action { get; set; }
    public List<CollabGeom> payload { get; set; }
    public MessageBase(){  }
    public MessageBase(MessageType action, List<CollabGeom> payload) { this.action = action; this.payload = payload; }
    /// <summary>
    /// A GetAll request carries an empty list rather than null, so its payload serializes as [].
    /// </summary>
    public static MessageBase FetchMessage() 
    {
      return new MessageBase { action = MessageType.GetAll, payload = new List<CollabGeom>() };  
    }
    public string ToJson()
    {
      return JsonConvert.SerializeObject(this, Formatting.None);
    }
    public static MessageBase FromJson(string json)
    {
      // The expected shape is {"action":…,"payload":[{…}]}. A message lacking a payload array
      // yields null instead of a message.
      JObject jsonObj = JObject.Parse(json);
      JArray payloadArray = jsonObj["payload"] as JArray;
      if (payloadArray == null)
      {
        Console.WriteLine("No payload found.");
        return null;
      }
      // action, geom_type and guid are read as nullable values and unwrapped with .Value, so a
      // missing one throws rather than defaulting.
      var action = jsonObj["action"]?.ToObject<MessageType>();
      List<CollabGeom> payloadList = new List<CollabGeom>();
      foreach (JToken token in payloadArray)
      {
        JObject geomObj = (JObject)token;
        var geom_type = geomObj["geom_type"]?.ToObject<GeometryType>() ;
        var geometry = geomObj["geometry"]?.ToObject<Rhino.Geometry.Brep>();
        var guid = geomObj["guid"]?.ToObject<Guid>();
        var coordinates = geomObj["coordinates"]?.ToObject<Dictionary<string, double[]>>();
        var quaternion = geomObj["quaternion"]?.ToObject<Dictionary<string, double[]>>();
        var robot_reachable = geomObj["robot_reachable"]?.ToObject<bool>() ?? false;
        var robot_path = geomObj["robot_path"]?.ToObject<double[][]>();
        // Unlike the fields around them, the two times are required: a missing key makes ToString
        // throw. The text is parsed with the current culture.
        var creation_time = DateTime.Parse(geomObj["creation_time"].ToString());
        var last_modified_time = DateTime.Parse(geomObj["last_modified_time"].ToString());
        var creator = geomObj["creator"]?.ToString();
        var color = ParseColor(geomObj["color"]?.ToString());
        var msg = geomObj["msg"]?.ToString();

        CollabGeom geom = new CollabGeom { 
          geom_type    = geom_type.Value,
          geometry     = geometry,
          guid         = guid.Value,
          coordinates  = coordinates,
          robot_reachable = robot_reachable,
          robot_path    = robot_path,
          creation_time = creation_time,
          last_modified_time = last_modified_time,
          creator       = creator,
          color         = color,
          msg           = msg
        };

        payloadList.Add(geom);
      }
      return new MessageBase(action.Value, payloadList); 
    }

    /// <summary>
    /// Example: "255, 0, 128" parses to an opaque color because int.TryParse allows surrounding
    /// spaces. "255,0" or non-numeric parts give Color.Empty.
    /// </summary>
    static Color ParseColor(string colorString)
    {
      if (string.IsNullOrWhiteSpace(colorString))
        return Color.Empty; // Return an empty color if no string is provided.

      // Assuming the colorString is in the format "R,G,B"
      var parts = colorString.Split(',');
      if (parts.Length == 3 &&
          int.TryParse(parts[0], out int r) &&
          int.TryParse(parts[1], out int g) &&
          int.TryParse(parts[2], out int b))
      {
        return Color.FromArgb(r, g, b); // Return the color if parsing is successful.
      }

      return Color.Empty; // Return an empty color if parsing fails.
    }
  }
}
