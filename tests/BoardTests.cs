using System.Collections.Generic;
using Xunit;
using static AbilityController;

public class BoardTests : Play
{
    static StringPair Edge(string a, string b) => new StringPair(a, b, "");

    [Fact]
    public void CountOccurrencesCountsDisjointCopiesOfThePattern()
    {
        AbilityController board = Start()["AbilityBoard"].GetComponent<AbilityController>();
        var sequence = new List<StringPair> { Edge("A", "B"), Edge("A", "B"), Edge("B", "C") };

        Assert.Equal(2, board.CountOccurrences(new List<StringPair> { Edge("A", "B") }, sequence));
        Assert.Equal(1, board.CountOccurrences(new List<StringPair> { Edge("A", "B"), Edge("B", "C") }, sequence));
        Assert.Equal(0, board.CountOccurrences(new List<StringPair> { Edge("C", "D") }, sequence));
        Assert.Equal(0, board.CountOccurrences(new List<StringPair>(), sequence));
        Assert.Equal(0, board.CountOccurrences(new List<StringPair> { Edge("A", "B"), Edge("A", "B"), Edge("A", "B"), Edge("A", "B") }, sequence));
    }
}
