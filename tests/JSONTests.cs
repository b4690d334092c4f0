/*
 * Checks JSON parsing of nested values and escapes, and the position named in a parse error.
 */
using System;
using SimpleJSON;
using Xunit;

namespace EldeTo.Tests
{
    public class JSONTests
    {
        [Fact]
        public void ParseReadsNestedObjectsArraysAndEscapes()
        {
            JSONNode node = JSON.Parse(" { \"game\" : { \"name\": \"Elde\\\"To\\u00e9\\n\\/\" }, \"list\": [ 1.5e2, true, null, \"a\\\\b\", [], {} ] } ");
            Assert.Equal(2, node.Count);
            Assert.Equal("Elde\"To\u00e9\n/", node["game"]["name"].Value);
            Assert.Null(node["missing"]);
            JSONNode list = node["list"];
            Assert.Equal(6, list.Count);
            Assert.Equal("1.5e2", list[0].Value);
            Assert.Equal("true", list[1].Value);
            Assert.Equal("null", list[2].Value);
            Assert.Equal("a\\b", list[3].Value);
            Assert.Equal(0, list[4].Count);
        }

        [Fact]
        public void ParseThrowsWhereTextIsNotJSON()
        {
            // Index 11 is the '}' where the array needs ',' or ']'.
            var error = Assert.Throws<FormatException>(() => JSON.Parse("{\"a\": [1, 2}"));
            Assert.Contains("11", error.Message);
        }
    }
}
