// Stand-in for QuestPDF (QuestPDF.Infrastructure: IContainer, ITableCellContainer, IDocumentContainer), built on PDFsharp 6.2.4.
namespace QuestPDF.Infrastructure;

/// <summary>
/// A slot in the layout that takes exactly one piece of content; the fluent extension methods in
/// QuestPDF.Fluent fill it.
/// </summary>
public interface IContainer
{
}

/// <summary>
/// A table cell slot; ColumnSpan sets how many columns it covers.
/// </summary>
public interface ITableCellContainer : IContainer
{
}

/// <summary>
/// The document being composed; Page adds a page template to it.
/// </summary>
public interface IDocumentContainer
{
}
