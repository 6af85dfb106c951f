/*
 * Preloads a SharePoint client people picker with login names. Each non-blank name is passed
 * through a PeopleEditor's entity validation and marked resolved, and the resulting entities are
 * added to the picker in one call.
 */
using System.Linq;
using Microsoft.SharePoint.WebControls;

namespace Quabeno.RalbeTec
{
    public static class ClientPeoplePickerExtensions
    { 
        public static void AddInitialLogins(this ClientPeoplePicker picker, params string[] loginNames)
        {
            if (loginNames == null || loginNames.Length == 0)
            {
                return;
            }

            PeopleEditor editor = new PeopleEditor();

            var entities = loginNames.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n =>
            {
                PickerEntity entity = new PickerEntity();
                entity.Key = n;
                entity = editor.ValidateEntity(entity);
                // IsResolved is set to true after validation, whatever the validation itself
                // reported.
                entity.IsResolved = true;
                return entity;
            }).ToList();

            picker.AddEntities(entities);
        }
    }
}
