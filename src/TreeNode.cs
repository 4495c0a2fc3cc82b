internal class TreeNode
{
    private Record record;
    private Tag tag;
    private bool marked;
    private TreeNode parent;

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
    /// Parent stays null until this is called; passing null is accepted and clears it.
    /// </summary>
    internal void SetParent(TreeNode node)
    {
        parent = node;
    }
}
