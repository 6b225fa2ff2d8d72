/*
 * Declares an empty internal class with no members or behavior.
 */
namespace App.Backup.Internal
{
    using ZALRELIN.Device;
    using ZALRELIN.Common;

    internal class ContactsPlaceholder
    {
    }
}
