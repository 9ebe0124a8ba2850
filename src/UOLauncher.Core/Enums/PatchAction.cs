/*
 * Lists the kinds of patch change, serialized to JSON as names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace UOLauncher.Core.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<PatchAction>))]
public enum PatchAction
{
    Add,
    Update,
    Delete
}
