using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using NORNEZA.Migrations;
using Npgsql;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// Starts the program against a new test database on the local PostgreSQL and calls its jobs
/// over HTTP.
/// </summary>
public class ApiFixture : IDisposable
{
    public const string Server = "Host=127.0.0.1;Username=postgres;Password=postgres";
    /// <summary>Set TEST_DB_SUFFIX to give parallel runs databases of their own.</summary>
    private static readonly string Suffix = Environment.GetEnvironmentVariable("TEST_DB_SUFFIX");
    public static readonly string Database = Server + ";Database=mh_ops_test" + Suffix;
    /// <summary>The test database with "mh_ops" replaced as the filter does for FilePathHead ID 1.</summary>
    public static readonly string RoutedDatabase = Server + ";Database=mh_db_test" + Suffix;
    /// <summary>The organisation whose FilePathHead entry routes its request log to mh_db.</summary>
    public static readonly Guid RoutedOrg = Guid.Parse("aaaaaaaa-0000-0000-0000-00000000000a");

    private readonly WebApplicationFactory<Program> factory;
    public HttpClient Client { get; }

    public ApiFixture()
    {
        foreach (var name in new[] { "mh_ops_test" + Suffix, "mh_db_test" + Suffix })
            Execute(Server + ";Database=postgres", $"DROP DATABASE IF EXISTS {name} WITH (FORCE)");
        Environment.SetEnvironmentVariable("ConnectionStrings__default", Database);
        Environment.SetEnvironmentVariable("FilePathHead__0__NAME", RoutedOrg.ToString().ToUpperInvariant());
        Environment.SetEnvironmentVariable("FilePathHead__0__ID", "1");
        factory = new WebApplicationFactory<Program>();
        Client = factory.CreateClient();
        using var routed = new MigrationContext(RoutedDatabase);
        routed.Database.EnsureCreated();
    }

    /// <summary>Calls a job with a JSON body and answers its JsonActionResult.</summary>
    public async Task<JsonElement> Post(string path, object body)
    {
        var response = await Client.PostAsJsonAsync(path, body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>Stores rows as they are, through the program's own database context.</summary>
    public static void Insert(params object[] rows)
    {
        using var db = new MigrationContext(Database);
        db.AddRange(rows);
        db.SaveChanges();
    }

    public static void Update(object row)
    {
        using var db = new MigrationContext(Database);
        db.Update(row);
        db.SaveChanges();
    }

    /// <summary>The stored rows of a table, of the test database or of another.</summary>
    public static List<T> Read<T>(string connection = null) where T : class
    {
        using var db = new MigrationContext(connection ?? Database);
        return db.Set<T>().AsNoTracking().ToList();
    }

    public static void Execute(string connection, string sql)
    {
        using var con = new NpgsqlConnection(connection);
        con.Open();
        new NpgsqlCommand(sql, con).ExecuteNonQuery();
    }

    public void Dispose()
    {
        Client.Dispose();
        factory.Dispose();
    }

    /// <summary>The database settings of the program's context hold before this fixture's first connection.</summary>
    static ApiFixture()
    {
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MigrationContext).TypeHandle);
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture> { }
