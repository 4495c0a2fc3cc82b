/*
 * Checks that a TreeNode keeps the exact Record and Tag it was built with and holds its Marked
 * flag. SetParent links a parent and clears it when given null.
 */
using Xunit;

public class TreeNodeTests {

    [Fact]
    public void NodeKeepsItsRecordAndTagAndLinksToAParent() {
        Record record = new Record();
        Tag tag = new Tag();
        TreeNode parent = new TreeNode(new Record(), new Tag());
        TreeNode node = new TreeNode(record, tag);

        node.SetParent(parent);
        node.Marked = true;

        Assert.Same(record, node.Record);
        Assert.Same(tag, node.Tag);
        Assert.Same(parent, node.Parent);
        Assert.True(node.Marked);
        node.SetParent(null);
        Assert.Null(node.Parent);
    }
}
