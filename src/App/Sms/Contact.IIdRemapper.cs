/*
 * Lets Contact change one list entry's id from a local value to the value the device reports.
 */
namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal interface IIdRemapper
        {
            #region Methods

            void RemapId(int oldId, int newId);

            #endregion
        }

        #endregion
    }
}
