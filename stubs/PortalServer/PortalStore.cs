// Stand-in for the RenraTor Portal WebAPI: the in-memory data store behind the stub routes.
// Not the real server's storage. State lives only as long as the process; every start reloads seed.json.

using System.Text.Json;
using System.Text.Json.Nodes;

namespace PortalServer;

/// <summary>
/// Generic in-memory data: named collections of <see cref="JsonObject"/> rows, loaded from a seed file.
/// Rows use the client's wire names, so routes can return them as they are.
/// </summary>
/// <remarks>
/// Seed file shape: <c>{ "$keys": { "users": "intUserID", ... }, "users": [ {...}, ... ], ... }</c>.
/// <c>$keys</c> names each collection's id field; a collection not listed there uses <c>"id"</c>.
/// Every read returns deep copies, so callers may change or serialize what they get without touching
/// the store; write through <see cref="JsonCollection.Add"/>, <see cref="JsonCollection.Update(long, JsonObject)"/>
/// and <see cref="JsonCollection.Remove(long)"/>.
/// </remarks>
public sealed class PortalStore
{
    private readonly object _gate = new();
    private readonly Dictionary<string, JsonCollection> _collections = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _keys = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The file this store was loaded from, or null for an empty store.</summary>
    public string? SeedPath { get; private set; }

    /// <summary>An empty store (no seed).</summary>
    public PortalStore() { }

    /// <summary>Loads a seed file (see the class remarks for its shape).</summary>
    public static PortalStore Load(string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path),
                       documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })
                   as JsonObject
                   ?? throw new InvalidDataException($"Seed file {path} is not a JSON object.");
        var store = FromJson(root);
        store.SeedPath = Path.GetFullPath(path);
        return store;
    }

    /// <summary>Builds a store from a seed-shaped JSON object (handy in tests).</summary>
    public static PortalStore FromJson(JsonObject root)
    {
        var store = new PortalStore();
        if (root["$keys"] is JsonObject keys)
        {
            foreach (var (name, field) in keys)
            {
                if (field?.GetValue<string>() is { Length: > 0 } f) store._keys[name] = f;
            }
        }

        foreach (var (name, value) in root)
        {
            if (name.StartsWith('$')) continue;
            if (value is not JsonArray rows)
                throw new InvalidDataException($"Seed collection '{name}' must be an array of objects.");
            var collection = store.Collection(name);
            foreach (var row in rows)
            {
                if (row is not JsonObject obj)
                    throw new InvalidDataException($"Seed collection '{name}' holds a non-object row.");
                collection.Add(obj);
            }
        }
        return store;
    }

    /// <summary>The collection of that name; created empty on first use.</summary>
    public JsonCollection this[string name] => Collection(name);

    /// <summary>
    /// The collection of that name, created empty on first use. <paramref name="idField"/> applies only
    /// when the collection is created here and the seed's <c>$keys</c> does not name one.
    /// </summary>
    public JsonCollection Collection(string name, string? idField = null)
    {
        lock (_gate)
        {
            if (!_collections.TryGetValue(name, out var collection))
            {
                var key = _keys.TryGetValue(name, out var k) ? k : idField ?? "id";
                collection = new JsonCollection(name, key);
                _collections[name] = collection;
            }
            return collection;
        }
    }

    /// <summary>Names of the collections that exist so far.</summary>
    public IReadOnlyList<string> CollectionNames
    {
        get { lock (_gate) return _collections.Keys.OrderBy(n => n, StringComparer.Ordinal).ToList(); }
    }
}

/// <summary>
/// One named, thread-safe list of rows with a numeric id field (<see cref="IdField"/>).
/// All reads return deep copies.
/// </summary>
public sealed class JsonCollection
{
    private readonly object _gate = new();
    private readonly List<JsonObject> _rows = new();
    private long _lastId;

    internal JsonCollection(string name, string idField)
    {
        Name = name;
        IdField = idField;
    }

    public string Name { get; }

    /// <summary>The row field holding the numeric id, e.g. <c>intCompanyID</c>.</summary>
    public string IdField { get; }

    public int Count { get { lock (_gate) return _rows.Count; } }

    /// <summary>Copies of all rows, in insertion order.</summary>
    public List<JsonObject> All()
    {
        lock (_gate) return _rows.Select(Copy).ToList();
    }

    /// <summary>Copies of the rows matching <paramref name="predicate"/> (which sees the stored rows: do not change them).</summary>
    public List<JsonObject> Where(Func<JsonObject, bool> predicate)
    {
        lock (_gate) return _rows.Where(predicate).Select(Copy).ToList();
    }

    /// <summary>A copy of the row whose id is <paramref name="id"/>, or null.</summary>
    public JsonObject? Find(long id)
    {
        lock (_gate) return FindStored(id) is { } row ? Copy(row) : null;
    }

    /// <summary>
    /// A copy of the first row whose <paramref name="field"/> equals <paramref name="value"/>, or null.
    /// Numbers compare by value (<c>1</c> matches <c>1</c>, <c>1L</c> and <c>"1"</c>), strings ignore case.
    /// </summary>
    public JsonObject? FindBy(string field, object? value)
    {
        lock (_gate) return _rows.FirstOrDefault(r => Json.ValueEquals(r[field], value)) is { } row ? Copy(row) : null;
    }

    /// <summary>Copies of every row whose <paramref name="field"/> equals <paramref name="value"/> (as in <see cref="FindBy"/>).</summary>
    public List<JsonObject> FindAll(string field, object? value)
    {
        lock (_gate) return _rows.Where(r => Json.ValueEquals(r[field], value)).Select(Copy).ToList();
    }

    /// <summary>The id the next <see cref="Add"/> without an id would get.</summary>
    public long NextId()
    {
        lock (_gate) return _lastId + 1;
    }

    /// <summary>
    /// Stores a copy of <paramref name="row"/>. When its id field is missing, null or 0 it gets the next id
    /// (highest so far + 1). Throws if a row with that id exists. Returns a copy of the stored row.
    /// </summary>
    public JsonObject Add(JsonObject row)
    {
        ArgumentNullException.ThrowIfNull(row);
        var stored = Copy(row);
        lock (_gate)
        {
            var id = Json.GetLong(stored, IdField) ?? 0;
            if (id == 0)
            {
                id = _lastId + 1;
                stored[IdField] = id;
            }
            else if (FindStored(id) is not null)
            {
                throw new InvalidOperationException($"{Name} already holds a row with {IdField} {id}.");
            }
            _lastId = Math.Max(_lastId, id);
            _rows.Add(stored);
            return Copy(stored);
        }
    }

    /// <summary>
    /// Merges <paramref name="patch"/>'s fields into the row with that id (a field set to null in the patch
    /// is left out of the row, as the portal leaves out empty values; the id field is never changed).
    /// Returns a copy of the updated row, or null if none.
    /// </summary>
    public JsonObject? Update(long id, JsonObject patch)
    {
        ArgumentNullException.ThrowIfNull(patch);
        return Update(id, row =>
        {
            foreach (var (field, value) in patch)
            {
                if (string.Equals(field, IdField, StringComparison.Ordinal)) continue;
                if (value is null) row.Remove(field);
                else row[field] = value.DeepClone();
            }
        });
    }

    /// <summary>
    /// Runs <paramref name="change"/> on the stored row with that id, under the collection's lock
    /// (the id field is restored afterwards). Returns a copy of the updated row, or null if none.
    /// </summary>
    public JsonObject? Update(long id, Action<JsonObject> change)
    {
        ArgumentNullException.ThrowIfNull(change);
        lock (_gate)
        {
            if (FindStored(id) is not { } row) return null;
            change(row);
            row[IdField] = id;
            return Copy(row);
        }
    }

    /// <summary>Replaces the whole row with that id by a copy of <paramref name="row"/> (id kept). Returns the copy, or null if none.</summary>
    public JsonObject? Replace(long id, JsonObject row)
    {
        ArgumentNullException.ThrowIfNull(row);
        var stored = Copy(row);
        stored[IdField] = id;
        lock (_gate)
        {
            var index = _rows.FindIndex(r => Json.GetLong(r, IdField) == id);
            if (index < 0) return null;
            _rows[index] = stored;
            return Copy(stored);
        }
    }

    /// <summary>Removes the row with that id; false if there was none.</summary>
    public bool Remove(long id)
    {
        lock (_gate) return _rows.RemoveAll(r => Json.GetLong(r, IdField) == id) > 0;
    }

    /// <summary>Removes every row matching <paramref name="predicate"/>; returns how many went.</summary>
    public int RemoveWhere(Func<JsonObject, bool> predicate)
    {
        lock (_gate) return _rows.RemoveAll(r => predicate(r));
    }

    private JsonObject? FindStored(long id) => _rows.FirstOrDefault(r => Json.GetLong(r, IdField) == id);

    private static JsonObject Copy(JsonObject row) => (JsonObject)row.DeepClone();
}
