/*
 * Round-trips a small class through Serializer's XML string and JSON file helpers, checking
 * escaped null characters, a NaN double and an omitted null property.
 */
using Rennodex.Panel.Common.Primitives.Helpers;
using Xunit;

namespace Rennodex.Tests.Foundation;

public class SerializerTests
{
    public class Sample
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public string Missing { get; set; }
    }

    [Fact]
    public void XmlRoundTripKeepsNullCharactersThroughEscaping()
    {
        // The name goes in escaped and is read back through UnescapeXmlNulls; Missing stays null
        // and Value is 1.5.
        var source = new Sample { Name = Serializer.EscapeXmlNulls("a\0b"), Value = 1.5 };

        var copy = Serializer.DeserializeFromString<Sample>(source.SerializeToStrig());

        Assert.Equal("a\0b", Serializer.UnescapeXmlNulls(copy.Name));
        Assert.Equal(1.5, copy.Value);
    }

    [Fact]
    public void JsonFileRoundTripKeepsNaNAndOmitsNulls()
    {
        var file = Path.GetTempFileName();
        try
        {
            new Sample { Name = "x", Value = double.NaN }.JsonSerializeToFile(file);

            // Missing is null, so its name must not appear anywhere in the written JSON.
            Assert.DoesNotContain(nameof(Sample.Missing), File.ReadAllText(file));
            var copy = Serializer.JsonDeserializeFromFile<Sample>(file);
            Assert.Equal("x", copy.Name);
            Assert.True(double.IsNaN(copy.Value));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
