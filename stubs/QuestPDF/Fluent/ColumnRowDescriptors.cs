// Stand-in for QuestPDF (QuestPDF.Fluent: ColumnDescriptor, RowDescriptor), built on PDFsharp 6.2.4: vertical and horizontal stacks.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// Items stacked top to bottom; the column may break between and inside items across pages.
/// </summary>
public sealed class ColumnDescriptor
{
    internal ColumnElement Element { get; } = new ColumnElement();

    public IContainer Item()
    {
        var item = new Container();
        Element.Items.Add(item);
        return item;
    }
}

/// <summary>
/// Items side by side; each relative item gets a share of the width proportional to its size.
/// </summary>
public sealed class RowDescriptor
{
    internal RowElement Element { get; } = new RowElement();

    public IContainer RelativeItem(float size = 1)
    {
        var item = new Container();
        Element.Items.Add((size, item));
        return item;
    }
}
