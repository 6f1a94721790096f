// Stand-in for Rebex.Mime (MimeEntity, MimeEntityCollection, MimeMessage): MIME parts and messages built
// and written by MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Rebex.Mime.Headers;

using MK = MimeKit;

namespace Rebex.Mime;

/// <summary>
/// One MIME entity: a text body, a file body, or (with a multipart content type) a list of parts.
/// File bodies are read when the entity is written, so the file must still exist then.
/// </summary>
public class MimeEntity
{
    private string _text;
    private string _filePath;
    private string _fileName;

    public MimeEntity()
    {
        Parts = new MimeEntityCollection();
    }

    public ContentType ContentType { get; set; }

    public ContentDisposition ContentDisposition { get; set; }

    /// <summary>
    /// The child entities; written only when ContentType is multipart (or no body was set).
    /// </summary>
    public MimeEntityCollection Parts { get; }

    /// <summary>
    /// Makes the entity a text body of the given media type (for example "text/html"), sent as UTF-8.
    /// </summary>
    public void SetContent(string content, string mediaType)
    {
        ContentType = new ContentType(mediaType);
        _text = content ?? string.Empty;
        _filePath = null;
        _fileName = null;
    }

    /// <summary>
    /// Makes the entity a file body of the given media type, named fileName in its headers.
    /// </summary>
    public void SetContentFromFile(string path, string fileName, string mediaType)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(null, path);
        }

        ContentType = new ContentType(string.IsNullOrEmpty(mediaType) ? MK.MimeTypes.GetMimeType(path) : mediaType);
        _filePath = path;
        _fileName = string.IsNullOrEmpty(fileName) ? Path.GetFileName(path) : fileName;
        _text = null;
    }

    /// <summary>
    /// Builds the MimeKit entity. File streams opened for it are added to <paramref name="owned"/>
    /// and must be disposed by the caller once the message is written.
    /// </summary>
    internal MK.MimeEntity ToMimeKit(List<IDisposable> owned)
    {
        bool hasBody = _text != null || _filePath != null;
        if ((ContentType != null && ContentType.IsMultipart) || (!hasBody && Parts.Count > 0))
        {
            var multipart = new MK.Multipart(ContentType != null && ContentType.IsMultipart ? ContentType.Value.MediaSubtype : "mixed");
            foreach (MimeEntity part in Parts)
            {
                multipart.Add(part.ToMimeKit(owned));
            }

            return multipart;
        }

        MK.ContentType type = ContentType?.Value ?? new MK.ContentType("text", "plain");
        MK.MimePart result;
        if (_filePath != null)
        {
            var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            owned.Add(stream);
            result = new MK.MimePart(type.MediaType, type.MediaSubtype)
            {
                Content = new MK.MimeContent(stream),
                ContentTransferEncoding = MK.ContentEncoding.Base64,
                FileName = _fileName,
            };
        }
        else if (type.IsMimeType("text", "*"))
        {
            var textPart = new MK.TextPart(type.MediaSubtype);
            textPart.SetText(Encoding.UTF8, _text ?? string.Empty);
            result = textPart;
        }
        else
        {
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(_text ?? string.Empty));
            result = new MK.MimePart(type.MediaType, type.MediaSubtype)
            {
                Content = new MK.MimeContent(stream),
                ContentTransferEncoding = MK.ContentEncoding.Base64,
            };
        }

        if (ContentDisposition != null)
        {
            result.ContentDisposition = new MK.ContentDisposition(ContentDisposition.Value.Disposition);
            if (_fileName != null)
            {
                result.ContentDisposition.FileName = _fileName;
            }
        }

        return result;
    }
}

/// <summary>
/// The child entities of a multipart entity, in order.
/// </summary>
public sealed class MimeEntityCollection : IEnumerable<MimeEntity>
{
    private readonly List<MimeEntity> _items = new List<MimeEntity>();

    public int Count => _items.Count;

    /// <returns>The index of the added entity.</returns>
    public int Add(MimeEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        _items.Add(entity);
        return _items.Count - 1;
    }

    public IEnumerator<MimeEntity> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// A whole message: an entity with To and Subject headers, written out in RFC 5322 form by Save.
/// </summary>
public class MimeMessage : MimeEntity
{
    public MailAddressCollection To { get; set; } = new MailAddressCollection();

    public string Subject { get; set; }

    /// <summary>
    /// Writes the message (headers and body) to the stream; the stream stays open.
    /// </summary>
    public void Save(Stream output)
    {
        ArgumentNullException.ThrowIfNull(output);
        var owned = new List<IDisposable>();
        try
        {
            var message = new MK.MimeMessage();
            To?.CopyTo(message.To);
            message.Subject = Subject ?? string.Empty;
            message.Body = ToMimeKit(owned);

            // This message type has no From; an empty "From:" header is left out rather than written
            // (Gmail fills in the signed-in account).
            if (message.From.Count == 0)
            {
                message.Headers.Remove(MK.HeaderId.From);
            }

            message.WriteTo(output);
        }
        finally
        {
            foreach (IDisposable item in owned)
            {
                item.Dispose();
            }
        }
    }
}
