/// <summary>
/// Pairs a Record and Tag, fixed at construction, with a settable mark flag (initially false) and a
/// parent link that starts null.
/// </summary>
internal class TreeNode
{
    private Record record;
    private Tag tag;
    private bool marked;
    private TreeNode parent;

    internal TreeNode(Record record, Tag tag)
    {
        this.record = record;
        this.tag = tag;
    }

    internal Record Record
    {
        get { return record; }
    }

    internal bool Marked
    {
        get { return marked; }
        set { marked = value; }
    }

    internal Tag Tag
    {
        get { return tag; }
    }

    internal TreeNode Parent
    {
        get { return parent; }
    }

    /// <summary>
    /// The Parent property has no setter, so this is the only way to change the link; passing null
    /// clears it.
    /// </summary>
    internal void SetParent(TreeNode node)
    {
        parent = node;
    }
}

internal class Record
{
}

internal class Tag
{
}
