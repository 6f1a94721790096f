// Stand-in for Rebex.Mime.Headers (MailAddress, MailAddressCollection, ContentType, ContentDisposition):
// address and header values parsed by MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;

using MK = MimeKit;

namespace Rebex.Mime.Headers;

/// <summary>
/// One mailbox, written as "user@host" or "Name &lt;user@host&gt;".
/// </summary>
public sealed class MailAddress
{
    public MailAddress(string address)
    {
        ArgumentException.ThrowIfNullOrEmpty(address);
        Mailbox = MK.MailboxAddress.Parse(address.Trim());
    }

    internal MailAddress(MK.MailboxAddress mailbox)
    {
        Mailbox = mailbox;
    }

    internal MK.MailboxAddress Mailbox { get; }

    public override string ToString() => Mailbox.ToString();
}

/// <summary>
/// An ordered list of mailboxes (To, Cc, ...).
/// </summary>
public sealed class MailAddressCollection : IEnumerable<MailAddress>
{
    private readonly List<MailAddress> _items = new List<MailAddress>();

    public int Count => _items.Count;

    /// <summary>
    /// Parses one address or a comma-separated list and adds every mailbox in it (group members
    /// included).
    /// </summary>
    /// <returns>The number of mailboxes added.</returns>
    public int Add(string addresses)
    {
        ArgumentException.ThrowIfNullOrEmpty(addresses);
        int added = 0;
        foreach (MK.MailboxAddress mailbox in MK.InternetAddressList.Parse(addresses).Mailboxes)
        {
            _items.Add(new MailAddress(mailbox));
            added++;
        }

        return added;
    }

    internal void CopyTo(MK.InternetAddressList target)
    {
        foreach (MailAddress address in _items)
        {
            target.Add(address.Mailbox);
        }
    }

    public IEnumerator<MailAddress> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// A Content-Type value such as "text/html" or "multipart/mixed".
/// </summary>
public sealed class ContentType
{
    public ContentType(string mediaType)
    {
        ArgumentException.ThrowIfNullOrEmpty(mediaType);
        Value = MK.ContentType.Parse(mediaType);
    }

    internal MK.ContentType Value { get; }

    internal bool IsMultipart => Value.IsMimeType("multipart", "*");

    public override string ToString() => Value.MimeType;
}

/// <summary>
/// A Content-Disposition value such as "attachment" or "inline".
/// </summary>
public sealed class ContentDisposition
{
    public ContentDisposition(string disposition)
    {
        ArgumentException.ThrowIfNullOrEmpty(disposition);
        Value = MK.ContentDisposition.Parse(disposition);
    }

    internal MK.ContentDisposition Value { get; }

    public override string ToString() => Value.Disposition;
}
