/*
 * Which passphrase protects a file group's key file (FileGroupGetPassphraseDescription): its kind
 * (e.g. the product key; null when the key file does not say) and the ID of the key entry.
 */
using RalviRio.Common.Security;

namespace RalviRio.Common.Types
{
    public sealed class PassphraseDescription
    {
        public PassphraseDescription()
        {
        }

        public PassphraseDescription(PassphraseKind? passphraseKind, string id)
        {
            Kind = passphraseKind;
            Id = id;
        }

        public PassphraseKind? Kind { get; set; }

        public string Id { get; set; }
    }
}
