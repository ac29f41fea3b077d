/*
 * Thin stores for data forms and their records over EntityStore. Create, read, update and delete
 * pass straight through. Each list filters every stored row of its kind in memory and then pages
 * in id order, with forms listed per account and records per form.
 */
using TorroZo.Common.Forms;

namespace TorroZo.Data.Forms;

public static class DataFormCommand
{
    public static Task<DataForm> CreateNewFormAsync(DataForm form) => EntityStore.InsertAsync(form);

    public static Task<DataForm> GetDataFormAsync(long formId) => EntityStore.GetAsync<DataForm>(formId);

    public static Task<DataForm> UpdateDataFormAsync(DataForm form) => EntityStore.UpdateAsync(form);

    public static Task<bool> DeleteDataFormAsync(long formId) => EntityStore.DeleteAsync<DataForm>(formId);

    /// <summary>
    /// The account id always filters here, so 0 matches only forms stored with account 0; a null
    /// status and empty keywords match all.
    /// </summary>
    public static async Task<DataFormCollection> GetDataFormsAsync(int pageIndex, int pageSize, long accountId,
        EntityStatus? status, string nameKeywords) =>
        (await EntityStore.ListAsync<DataForm>(f => f.AccountId == accountId && (status == null || f.Status == status)
            && f.Name.MatchesKeywords(nameKeywords)))
        .Page<DataForm, DataFormCollection>(pageIndex, pageSize);
}

public static class DataFormRecordCommand
{
    public static Task<DataFormRecord> CreateNewFormRecordAsync(DataFormRecord record) => EntityStore.InsertAsync(record);

    public static Task<DataFormRecord> GetFormRecordAsync(long recordId) => EntityStore.GetAsync<DataFormRecord>(recordId);

    public static Task<DataFormRecord> UpdateFormRecordAsync(DataFormRecord record) => EntityStore.UpdateAsync(record);

    public static Task<bool> DeleteFormRecordAsync(long recordId) => EntityStore.DeleteAsync<DataFormRecord>(recordId);

    /// <summary>
    /// formId is likewise always compared, so there is no value meaning any form.
    /// </summary>
    public static async Task<DataFormRecordCollection> GetFormRecordsAsync(int pageIndex, int pageSize, long formId,
        EntityStatus? status) =>
        (await EntityStore.ListAsync<DataFormRecord>(r => r.FormId == formId && (status == null || r.Status == status)))
        .Page<DataFormRecord, DataFormRecordCollection>(pageIndex, pageSize);
}
