/*
 * Builds a new instance of a system entity type from mapped values and persists it through
 * SystemEntityFactory. It first stamps the owner account on the object. It then matches each
 * mapped alias against the type's workflow entity fields to find the property to set, and does the
 * same for long-typed association ids. A mapping that throws is logged and skipped, so one bad
 * column does not stop the record. It returns the created entity's Id, or -1 when the owner
 * account is not positive or creation yields nothing.
 */
using System.Reflection;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Entities;

public static class SystemEntityManager
{
    public static async Task<long> CreateEntityRecordAsync(Type type, long ownerAccountId, List<KeyValuePair<string, string>> propertyMappers, List<KeyValuePair<string, long>> entityAssociationMappers)
    {
        if (ownerAccountId <= 0)
            return -1;

        var entityObject = Activator.CreateInstance(type);
        if (entityObject != null)
        {
            // OwnerAccountId is preferred, with AccountId as the fallback; a type with neither
            // gets no account set.
            PropertyInfo accountIdProperty = type.GetProperty("OwnerAccountId") ??
                                             type.GetProperty("AccountId");
            if (accountIdProperty != null)
                entityObject.SetPropertyValue(accountIdProperty.Name, ownerAccountId);
        }
        var entityFields = SimpleWorkflowEntityField.GetSimplifiedWorkflowEntityFields(type.FullName);
        var associationFields = SimpleWorkflowEntityField.GetEntityAssociationWorkflowEntityFields(type.FullName);
        // Empty values are skipped, so those properties keep their defaults.
        foreach (var mapper in propertyMappers.Where(k => k.Value.IsNotNullOrEmpty()))
        {
            try
            {
                // Aliases are compared case-sensitively, and an alias with no matching field is
                // silently ignored.
                var field = entityFields.FirstOrDefault(c =>
                    c.Alias.Equals(mapper.Key, StringComparison.InvariantCulture));
                if(field == null)
                    continue;
                var entityProperty = type.GetProperty(field.CallerMemberName);
                if (entityProperty == null)
                    throw new TorroZoException("Unidentified property found in value mappers");
                // Each value is converted with JsonDeserialize into the property's declared type.
                // A failure lands in the catch below and is only logged.
                entityObject.SetPropertyValue(field.CallerMemberName, mapper.Value.JsonDeserialize(entityProperty.PropertyType));
            }
            catch (Exception e)
            {
                OeCore.LogError("Creating Entity Record: mismatched property field: " + mapper.Key);
            }
        }
        foreach (var mapper in entityAssociationMappers)
        {
            try
            {
                var associationField = associationFields.FirstOrDefault(c =>
                    c.Alias.Equals(mapper.Key, StringComparison.InvariantCulture));
                if (associationField == null)
                    continue;
                var entityProperty = type.GetProperty(associationField.CallerMemberName);
                if (entityProperty == null)
                    throw new TorroZoException("Unidentified property found in value mappers");
                // The association property must be exactly long; a long? or int property is
                // rejected here and the error is logged.
                if (entityProperty.PropertyType != typeof(long))
                    throw new TorroZoException("Identified association '" + mapper.Key + "' is not 'long' type in matched system entity");
                entityObject.SetPropertyValue(associationField.CallerMemberName, mapper.Value);
            }
            catch (Exception e)
            {
                OeCore.LogError("Creating Entity Record: mismatched association property field: " + mapper.Key);
            }
        }

        var systemEntity = await SystemEntityFactory.CreateSystemEntityAsync(type, entityObject);
        return systemEntity?.Id ?? -1;
    }
}
