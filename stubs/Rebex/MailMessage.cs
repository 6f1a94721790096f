// Stand-in for Rebex.Mail (MailMessage, AlternateView, Attachment and their collections): a mail message
// turned into a MimeKit message for sending.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Rebex.Mime;
using Rebex.Mime.Headers;

using MK = MimeKit;

namespace Rebex.Mail;

/// <summary>
/// One form of the message body (for example the HTML view).
/// </summary>
public class AlternateView
{
    private readonly MimeEntity _entity = new MimeEntity();

    public void SetContent(string content, string mediaType)
    {
        _entity.SetContent(content, mediaType);
    }

    internal MK.MimeEntity ToMimeKit(List<IDisposable> owned) => _entity.ToMimeKit(owned);
}

/// <summary>
/// A file attached under its bare file name, typed from its extension. The file is read when the
/// message is sent.
/// </summary>
public class Attachment
{
    private readonly MimeEntity _entity = new MimeEntity();

    public Attachment(string path)
    {
        _entity.ContentDisposition = new ContentDisposition("attachment");
        _entity.SetContentFromFile(path, Path.GetFileName(path), MK.MimeTypes.GetMimeType(path));
    }

    internal MK.MimeEntity ToMimeKit(List<IDisposable> owned) => _entity.ToMimeKit(owned);
}

public sealed class AlternateViewCollection : IEnumerable<AlternateView>
{
    private readonly List<AlternateView> _items = new List<AlternateView>();

    public int Count => _items.Count;

    internal AlternateView this[int index] => _items[index];

    /// <returns>The index of the added view.</returns>
    public int Add(AlternateView view)
    {
        ArgumentNullException.ThrowIfNull(view);
        _items.Add(view);
        return _items.Count - 1;
    }

    public IEnumerator<AlternateView> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class AttachmentCollection : IEnumerable<Attachment>
{
    private readonly List<Attachment> _items = new List<Attachment>();

    public int Count => _items.Count;

    /// <returns>The index of the added attachment.</returns>
    public int Add(Attachment attachment)
    {
        ArgumentNullException.ThrowIfNull(attachment);
        _items.Add(attachment);
        return _items.Count - 1;
    }

    public IEnumerator<Attachment> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// A message to send over SMTP: sender, recipients, subject, body views and attachments.
/// </summary>
public class MailMessage
{
    public MailAddressCollection To { get; set; } = new MailAddressCollection();

    public MailAddress From { get; set; }

    public string Subject { get; set; }

    public AlternateViewCollection AlternateViews { get; } = new AlternateViewCollection();

    public AttachmentCollection Attachments { get; } = new AttachmentCollection();

    /// <summary>
    /// One view is the body as is; several go into multipart/alternative (in the order added, the
    /// preferred one last); attachments wrap the body in multipart/mixed. File streams opened here are
    /// added to <paramref name="owned"/>.
    /// </summary>
    internal MK.MimeMessage ToMimeKit(List<IDisposable> owned)
    {
        var message = new MK.MimeMessage();
        if (From != null)
        {
            message.From.Add(From.Mailbox);
        }

        To?.CopyTo(message.To);
        message.Subject = Subject ?? string.Empty;

        MK.MimeEntity body;
        if (AlternateViews.Count == 0)
        {
            body = new MK.TextPart("plain") { Text = string.Empty };
        }
        else if (AlternateViews.Count == 1)
        {
            body = AlternateViews[0].ToMimeKit(owned);
        }
        else
        {
            var alternative = new MK.MultipartAlternative();
            foreach (AlternateView view in AlternateViews)
            {
                alternative.Add(view.ToMimeKit(owned));
            }

            body = alternative;
        }

        if (Attachments.Count > 0)
        {
            var mixed = new MK.Multipart("mixed") { body };
            foreach (Attachment attachment in Attachments)
            {
                mixed.Add(attachment.ToMimeKit(owned));
            }

            body = mixed;
        }

        message.Body = body;
        return message;
    }
}
