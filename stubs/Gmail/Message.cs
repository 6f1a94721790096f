// Stand-in for Google.Apis.Gmail.v1.Data (Message): the JSON body and response of users.messages.send.
using Google.Apis.Requests;

using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1.Data;

/// <summary>
/// A Gmail message. Raw is the whole RFC 2822 message in base64url without padding (the other fields
/// of the send response are not read by the callers and are ignored).
/// </summary>
public class Message : IDirectResponseSchema
{
    [JsonProperty("raw")]
    public virtual string Raw { get; set; }

    public virtual string ETag { get; set; }
}
