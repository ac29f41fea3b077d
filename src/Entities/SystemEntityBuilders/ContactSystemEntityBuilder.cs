/*
 * Implements ISystemEntityBuilder for contacts by casting the incoming object to Contact,
 * validating it, and calling ContactManager to create, soft-delete or update the record. Data that
 * is not a Contact casts to null, so create and update return null.
 */
using TorroZo.Common.Users;
using TorroZo.Core.Users;

namespace TorroZo.Core.Entities.SystemEntityBuilders;

public class ContactSystemEntityBuilder : ISystemEntityBuilder
{
    public async Task<BaseEntity> CreateSystemEntityAsync(object data)
    {
        var contact = (data) as Contact;
        BaseEntity entity = null;
        if (contact?.OwnerAccountId > 0 && contact.FirstName.IsNotNullOrEmpty())
        {
            // New contacts start InActive with a UTC creation time set here, overwriting whatever
            // the caller supplied.
            contact.Status = EntityStatus.InActive;
            contact.CreatedOnUtc = DateTime.UtcNow;
            entity = await ContactManager.CreateContactAsync(contact);
        }

        return entity;
    }

    public async Task<bool> DeleteSystemEntityAsync(long entityId)
    {
        var contact = await ContactManager.GetContactAsync(entityId);
        if (contact != null && contact.Id == entityId)
        {
            // Deletion is a status change saved through UpdateContactAsync, not a row removal.
            contact.Status = EntityStatus.Deleted;
            contact = await ContactManager.UpdateContactAsync(contact);
        }

        // True only if the contact loaded with a matching id and the update returned it with
        // Deleted status. A missing contact gives false.
        return contact?.Status == EntityStatus.Deleted;
    }

    public async Task<BaseEntity> UpdateSystemEntityAsync(object data)
    {
        var contact = (data) as Contact;
        BaseEntity entity = null;
        if (contact != null && contact.Id > 0 && contact.OwnerAccountId > 0 && contact.FirstName.IsNotNullOrEmpty())
        {
            entity = await ContactManager.UpdateContactAsync(contact);
        }

        return entity;
    }
}
