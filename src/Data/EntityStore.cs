using Newtonsoft.Json;
using Npgsql;
using NpgsqlTypes;

namespace TorroZo.Data;

/// <summary>
/// The core database: one table holding every entity as jsonb under its kind (the class name).
/// The schema is applied at first use. Values reach SQL only as parameters.
/// </summary>
public static class EntityStore
{
    private const string Schema =
        "create table if not exists entity(kind text not null, id bigserial primary key, data jsonb not null);" +
        "create index if not exists entity_kind on entity(kind);";

    private static readonly JsonSerializerSettings JsonSettings = new() { NullValueHandling = NullValueHandling.Ignore };
    private static string _schemaAppliedTo;

    private static async Task<NpgsqlConnection> OpenAsync()
    {
        var connectionString = OeCore.Instance?.DatabasesCoreDbConnectionString;
        if (connectionString.IsNullOrEmpty()) throw new TorroZoException("Db connection string not identified.");
        var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync();
        if (_schemaAppliedTo != connectionString)
        {
            await using var command = new NpgsqlCommand(Schema, connection);
            await command.ExecuteNonQueryAsync();
            _schemaAppliedTo = connectionString;
        }

        return connection;
    }

    private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, params (string, object)[] values)
    {
        var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in values)
            command.Parameters.Add(value is string s && name == "data"
                ? new NpgsqlParameter(name, NpgsqlDbType.Jsonb) { Value = s }
                : new NpgsqlParameter(name, value));
        return command;
    }

    private static string Kind<T>() => typeof(T).Name;
    private static string Json(object entity) => JsonConvert.SerializeObject(entity, JsonSettings);
    private static T Read<T>(string json, long id) where T : BaseEntity
    {
        var entity = JsonConvert.DeserializeObject<T>(json, JsonSettings);
        entity.Id = id;
        return entity;
    }

    /// <summary>Runs a query of one value; true when the database answers.</summary>
    public static async Task<bool> ScalarCheckAsync()
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "select 1");
        return Equals(await command.ExecuteScalarAsync(), 1);
    }

    /// <summary>Stores a new entity and returns it with its new Id.</summary>
    public static async Task<T> InsertAsync<T>(T entity) where T : BaseEntity
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "insert into entity(kind, data) values (@kind, @data) returning id",
            ("kind", Kind<T>()), ("data", Json(entity)));
        entity.Id = (long)(await command.ExecuteScalarAsync())!;
        return entity;
    }

    public static async Task<T> GetAsync<T>(long id) where T : BaseEntity
    {
        if (id <= 0) return null;
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "select data::text from entity where kind = @kind and id = @id",
            ("kind", Kind<T>()), ("id", id));
        return await command.ExecuteScalarAsync() is string json ? Read<T>(json, id) : null;
    }

    /// <summary>Replaces a stored entity; null when there is none with its Id.</summary>
    public static async Task<T> UpdateAsync<T>(T entity) where T : BaseEntity
    {
        if (entity == null || entity.Id <= 0) return null;
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "update entity set data = @data where kind = @kind and id = @id",
            ("kind", Kind<T>()), ("id", entity.Id), ("data", Json(entity)));
        return await command.ExecuteNonQueryAsync() == 1 ? entity : null;
    }

    /// <summary>Applies the change to the stored entity and stores it; null when there is none with the id.</summary>
    public static async Task<T> ChangeAsync<T>(long id, Action<T> change) where T : BaseEntity
    {
        var entity = await GetAsync<T>(id);
        if (entity == null) return null;
        change(entity);
        return await UpdateAsync(entity);
    }

    public static async Task<bool> DeleteAsync<T>(long id) where T : BaseEntity
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "delete from entity where kind = @kind and id = @id",
            ("kind", Kind<T>()), ("id", id));
        return await command.ExecuteNonQueryAsync() == 1;
    }

    /// <summary>Deletes those of the ids whose entity passes the check; returns how many went.</summary>
    public static async Task<int> DeleteManyAsync<T>(IEnumerable<long> ids, Func<T, bool> where = null) where T : BaseEntity
    {
        var count = 0;
        foreach (var id in ids ?? [])
        {
            var entity = await GetAsync<T>(id);
            if (entity != null && (where == null || where(entity)) && await DeleteAsync<T>(id)) count++;
        }

        return count;
    }

    /// <summary>Every stored entity of the kind, in the order of their ids.</summary>
    public static async Task<List<T>> ListAsync<T>() where T : BaseEntity
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "select id, data::text from entity where kind = @kind order by id",
            ("kind", Kind<T>()));
        await using var reader = await command.ExecuteReaderAsync();
        var list = new List<T>();
        while (await reader.ReadAsync()) list.Add(Read<T>(reader.GetString(1), reader.GetInt64(0)));
        return list;
    }

    /// <summary>
    /// Every stored entity of the kind; when there is none, the seed rows are stored first. A lock on the kind
    /// keeps two first calls from both seeding.
    /// </summary>
    public static async Task<List<T>> ListOrSeedAsync<T>(Func<IEnumerable<T>> seed) where T : BaseEntity
    {
        await using (var connection = await OpenAsync())
        await using (var transaction = await connection.BeginTransactionAsync())
        {
            await using (var command = Command(connection, "select pg_advisory_xact_lock(hashtext(@kind))", ("kind", Kind<T>())))
                await command.ExecuteNonQueryAsync();
            await using (var command = Command(connection, "select count(*) from entity where kind = @kind", ("kind", Kind<T>())))
                if ((long)(await command.ExecuteScalarAsync())! == 0)
                    foreach (var entity in seed())
                    {
                        await using var insert = Command(connection, "insert into entity(kind, data) values (@kind, @data)",
                            ("kind", Kind<T>()), ("data", Json(entity)));
                        await insert.ExecuteNonQueryAsync();
                    }

            await transaction.CommitAsync();
        }

        return await ListAsync<T>();
    }

    public static async Task<List<T>> ListAsync<T>(Func<T, bool> where) where T : BaseEntity =>
        (await ListAsync<T>()).Where(where).ToList();

    /// <summary>
    /// One page of the rows (pageIndex is 0-based; a pageSize of 0 or less means all rows), with
    /// the count of all rows.
    /// </summary>
    public static TC Page<T, TC>(this IEnumerable<T> rows, int pageIndex, int pageSize) where TC : BaseEntityCollection<T>
    {
        var all = rows.ToList();
        var result = Activator.CreateInstance<TC>();
        result.TotalRecordsCount = all.Count;
        result.AddRange(pageSize > 0 ? all.Skip(Math.Max(pageIndex, 0) * pageSize).Take(pageSize) : all);
        return result;
    }

    public static TC ToCollection<T, TC>(this IEnumerable<T> rows) where TC : BaseEntityCollection<T> => rows.Page<T, TC>(0, 0);

    public static bool MatchesKeywords(this string value, string keywords) =>
        keywords.IsNullOrEmpty() || (value?.Contains(keywords, StringComparison.OrdinalIgnoreCase) ?? false);
}
