using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>Every resource class of the client finds its strings (the .resx is embedded under the name its ResourceManager asks for).</summary>
    public class ResourceTests
    {
        [Fact]
        public void EveryResourceClassFindsItsStrings()
        {
            Assembly client = typeof(RalviRio.ResourceLocalizer).Assembly;
            var resourceClasses = client.GetTypes()
                .Select(t => (type: t, manager: t.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                .Where(x => x.manager != null && x.manager.PropertyType == typeof(ResourceManager) && x.type.Namespace != "RalviRio.Resources")
                .ToList();
            Assert.NotEmpty(resourceClasses);
            foreach (var (type, manager) in resourceClasses)
            {
                var strings = type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0);
                foreach (var property in strings)
                {
                    string value = (string)property.GetValue(null);
                    Assert.False(string.IsNullOrEmpty(value), type.FullName + "." + property.Name);
                }
            }
        }
    }
}
