/*
 * Scans the client assembly by reflection, skipping the RalviRio.Resources namespace, for types
 * that hold a static ResourceManager. Each such manager is asked for every key its type exposes,
 * and each key must give a non-empty string. A second test loads each of the two implementation
 * guide lists and parses it into a non-empty property set.
 */
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>Every resource class of the client finds its strings (the .resx is embedded under the name its ResourceManager asks for).</summary>
    public class ResourceTests
    {
        /// <summary>
        /// Static members of any visibility, so a ResourceManager kept in a non-public field or
        /// property is found too.
        /// </summary>
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        [Fact]
        public void EveryResourceClassFindsItsStrings()
        {
            Assembly client = typeof(RalviRio.ResourceLocalizer).Assembly;
            int checkedKeys = 0;
            foreach (var type in client.GetTypes().Where(t => t.Namespace != "RalviRio.Resources"))
            {
                // The type's manager is the first static field or property typed ResourceManager;
                // a type without one is skipped.
                var manager = type.GetFields(Static).Where(f => f.FieldType == typeof(ResourceManager)).Select(f => f.GetValue(null))
                    .Concat(type.GetProperties(Static).Where(p => p.PropertyType == typeof(ResourceManager)).Select(p => p.GetValue(null)))
                    .OfType<ResourceManager>().FirstOrDefault();
                if (manager == null)
                {
                    continue;
                }

                // the keys: string properties (Designer classes) and key constants (SR.Keys)
                var keys = type.GetProperties(Static).Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0).Select(p => p.Name)
                    .Concat(type.GetFields(Static).Where(f => f.IsLiteral && f.FieldType == typeof(string)).Select(f => (string)f.GetRawConstantValue()));
                // For a property the key is its name, for a constant its value; indexers are left
                // out since they take parameters.
                foreach (string key in keys)
                {
                    Assert.False(string.IsNullOrEmpty(manager.GetString(key)), type.FullName + ": " + key);
                    checkedKeys++;
                }
            }

            // The total must exceed 100, so a scan that finds no managers or only a few keys fails
            // instead of passing with nothing checked.
            Assert.True(checkedKeys > 100);
        }

        /// <summary>The server wizards' implementation guide lists are embedded where ImplementationGuideReader reads them.</summary>
        [Fact]
        public void TheImplementationGuideListsAreRead()
        {
            foreach (var kind in new[] { ImplementationGuideReader.GuideListKind.Imap, ImplementationGuideReader.GuideListKind.Exchange })
            {
                Assert.NotEmpty(ImplementationGuideReader.ParseImplementationGuidePropertySet(ImplementationGuideReader.LoadImplementationGuideListResource(kind)));
            }
        }
    }
}
