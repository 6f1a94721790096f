// Stand-in for Google.Apis.Gmail.v1 (GmailService, UsersResource, MessagesResource.SendRequest): posts
// users.messages.send to the Gmail REST endpoint through the Google.Apis client's HTTP layer.
using System;
using System.Collections.Generic;

using Google.Apis.Discovery;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Gmail.v1;

/// <summary>
/// The Gmail API service. Credentials, HTTP client factory and application name come from the
/// initializer; requests go to https://gmail.googleapis.com/ unless the initializer names another base
/// URI.
/// </summary>
public class GmailService : BaseClientService
{
    public GmailService(BaseClientService.Initializer initializer)
        : base(initializer)
    {
        Users = new UsersResource(this);
    }

    public override IList<string> Features => Array.Empty<string>();

    public override string Name => "gmail";

    public override string BaseUri => BaseUriOverride ?? "https://gmail.googleapis.com/";

    public override string BasePath => string.Empty;

    public virtual UsersResource Users { get; }

    /// <summary>
    /// OAuth 2.0 scopes of the Gmail API.
    /// </summary>
    public static class Scope
    {
        /// <summary>Send email on the user's behalf.</summary>
        public const string GmailSend = "https://www.googleapis.com/auth/gmail.send";
    }
}

/// <summary>
/// The "users" collection.
/// </summary>
public class UsersResource
{
    public UsersResource(IClientService service)
    {
        Messages = new MessagesResource(service);
    }

    public virtual MessagesResource Messages { get; }

    /// <summary>
    /// The "users.messages" collection.
    /// </summary>
    public class MessagesResource
    {
        private readonly IClientService _service;

        public MessagesResource(IClientService service)
        {
            _service = service;
        }

        /// <summary>
        /// Sends a message given in <see cref="Message.Raw"/> (base64url RFC 2822 text). userId "me" is
        /// the signed-in account.
        /// </summary>
        public virtual SendRequest Send(Message body, string userId)
        {
            return new SendRequest(_service, body, userId);
        }

        /// <summary>
        /// POST gmail/v1/users/{userId}/messages/send with the message as the JSON body; the response
        /// is the sent message (id, threadId, labels).
        /// </summary>
        public class SendRequest : ClientServiceRequest<Message>
        {
            public SendRequest(IClientService service, Message body, string userId)
                : base(service)
            {
                Body = body;
                UserId = userId;
                InitParameters();
            }

            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; private set; }

            private Message Body { get; }

            public override string MethodName => "send";

            public override string HttpMethod => "POST";

            public override string RestPath => "gmail/v1/users/{userId}/messages/send";

            protected override object GetBody() => Body;

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("userId", new Parameter
                {
                    Name = "userId",
                    IsRequired = true,
                    ParameterType = "path",
                    DefaultValue = null,
                    Pattern = null,
                });
            }
        }
    }
}
