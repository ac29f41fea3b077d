/*
 * Checks form and form-record requests before passing them to DataFormCommand and
 * DataFormRecordCommand. A form needs a positive AccountId, a name and at least one component in
 * FormIoTemplateConfig. A record needs a positive FormId, plus its own positive Id for updates.
 * When a check fails, the method returns a completed task with null, false or an empty collection
 * and does not query.
 */
using TorroZo.Common.Forms;
using TorroZo.Common.Inventory;
using TorroZo.Data.Forms;
using TorroZo.Data.Inventory;

namespace TorroZo.Core.Forms;

public static class DataFormManager
{
    /// <summary>
    /// A null form fails each lifted comparison here. The form also needs a positive AccountId, a
    /// name, and at least one component in FormIoTemplateConfig, so a null config or an empty
    /// component list is rejected.
    /// </summary>
    public static Task<DataForm?> CreateNewFormAsync(DataForm? form)
    {
        if (form?.AccountId > 0L & form?.Name.IsNotNullOrEmpty() == true &&
            form?.FormIoTemplateConfig?.Components?.Count > 0)
        {
            return DataFormCommand.CreateNewFormAsync(form!);
        }

        return Task.FromResult<DataForm?>(null);
    }

    public static Task<DataForm?> GetDataFormAsync(long formId)
    {
        if (formId <= 0L)
        {
            return Task.FromResult<DataForm?>(null);
        }

        return DataFormCommand.GetDataFormAsync(formId);
    }

    /// <summary>
    /// Uses the same rules as creation plus a positive Id, which separates forms already saved from
    /// new ones.
    /// </summary>
    public static Task<DataForm?> UpdateDataFormAsync(DataForm? form)
    {
        if (form             != null &&
            form.Id          > 0L &&
            form.AccountId   > 0L & (form?.Name.IsNotNullOrEmpty() == true) &&
            form.FormIoTemplateConfig?.Components?.Count > 0)
        {
            return DataFormCommand.UpdateDataFormAsync(form!);
        }

        return Task.FromResult<DataForm?>(null);
    }

    public static Task<bool> DeleteDataFormAsync(long formId)
    {
        if (formId <= 0L)
        {
            return Task.FromResult(false);
        }

        return DataFormCommand.DeleteDataFormAsync(formId);
    }

    /// <summary>
    /// A negative page index or an account Id of 0 or less returns an empty collection without
    /// querying. pageSize, status and nameKeywords pass through unchecked.
    /// </summary>
    public static Task<DataFormCollection?> GetDataFormsAsync(int pageIndex, int pageSize, long accountId,
                                                              EntityStatus? status      = null,
                                                              string? nameKeywords = null)
    {
        if (pageIndex < 0 || accountId <= 0L)
        {
            return Task.FromResult<DataFormCollection?>(new DataFormCollection());
        }

        return DataFormCommand.GetDataFormsAsync(pageIndex, pageSize, accountId, status, nameKeywords);
    }

    public static Task<DataFormRecord?> CreateNewFormRecordAsync(DataFormRecord? dfRecord)
    {
        // A new record needs only a positive FormId. A null record fails the property pattern.
        if (dfRecord is not { FormId: > 0L })
        {
            return Task.FromResult<DataFormRecord?>(null);
        }

        return DataFormRecordCommand.CreateNewFormRecordAsync(dfRecord);
    }

    public static Task<DataFormRecord?> GetFormRecordAsync(long recordId)
    {
        if (recordId <= 0L)
        {
            return Task.FromResult<DataFormRecord?>(null);
        }

        return DataFormRecordCommand.GetFormRecordAsync(recordId);
    }

    public static Task<DataFormRecord?> UpdateFormRecordAsync(DataFormRecord? dfRecord)
    {
        // Updates need both the record's own Id and its FormId to be positive.
        if (dfRecord is not { Id: > 0L, FormId: > 0L })
        {
            return Task.FromResult<DataFormRecord?>(null);
        }


        return DataFormRecordCommand.UpdateFormRecordAsync(dfRecord);
    }

    public static Task<bool> DeleteFormRecordAsync(long recordId)
    {
        if (recordId <= 0L)
        {
            return Task.FromResult(false);
        }

        return DataFormRecordCommand.DeleteFormRecordAsync(recordId);
    }

    /// <summary>
    /// Mirrors GetDataFormsAsync, keyed by form Id instead of account Id.
    /// </summary>
    public static Task<DataFormRecordCollection?> GetFormRecordsAsync(int pageIndex, int pageSize, long formId,
                                                                      EntityStatus? status = null)
    {
        if (pageIndex < 0 || formId <= 0L)
        {
            return Task.FromResult<DataFormRecordCollection?>(new DataFormRecordCollection());
        }

        return DataFormRecordCommand.GetFormRecordsAsync(pageIndex, pageSize, formId, status);
    }
}
