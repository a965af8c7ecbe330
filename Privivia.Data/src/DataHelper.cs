/*
 * Maintains database files for the lab application by running the bundled Firebird command-line
 * tools (gbak for backup and restore, isql for creating databases, importing scripts and
 * extracting schema) and by talking to the Firebird client library directly. Converting an
 * old-format database follows a fixed order: extract the schema with the old isql, collect table
 * names into the shared static list, create a new-format file, import the schema, and drop its
 * foreign keys. It then starts the helper executable on a named pipe, asks it to export the tables
 * in batches, loads the returned INSERT statements into the new file, and adds the foreign keys
 * back. The rows come back either as an SQL file or as blocks in a memory-mapped file. Building
 * the default database reuses the same steps with schema and data scripts read from embedded
 * resources. The table list is static, so every conversion or data export overwrites what the
 * previous call left there.
 */
using System.Diagnostics;
using System.Data;
using System.Globalization;
using FirebirdSql.Data.FirebirdClient;
using System.Text;
using System.Text.RegularExpressions;
using System.IO.Pipes;
using Caliburn.Micro;
using Castle.Core.Logging;
using FbApp;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Timers;

namespace Privivia.Data;

public class DataHelper
{
    /// <summary>
    /// Login used for every gbak and isql invocation; CreateConnectionString writes the same login
    /// into its connection strings.
    /// </summary>
    private const string UserName = "SYSDBA";
    private const string Password = "masterkey";
    /// <summary>
    /// Extensions decide which tool generation is used: a ".fdb5" input is backed up with the new
    /// gbak, anything else with the old one, and every file produced by UpdateFileNameIfExists gets
    /// ".fdb5".
    /// </summary>
    private const string BackupFileExtension = ".fbk";
    private const string FdbFileExtension = ".fdb";
    private const string Fdb5FileExtension = ".fdb5";
    /// <summary>
    /// Tool paths are relative, so they resolve against the process's current directory, while
    /// CreateConnectionString resolves client libraries against the application base directory.
    /// </summary>
    private const string Gbak2Path = "./firebird2/gbak.exe";
    private const string Gbak5Path = "./firebird5/gbak.exe";
    private const string Isql2Path = "./firebird2/isql.exe";
    private const string Isql5Path = "./firebird5/isql.exe";

    /// <summary>
    /// Filled by GetDatabaseTablesNames from a schema script and read by the export loops.
    /// ExportTables clears the list it is given, so after CreateDefaultDataFile passes this field
    /// directly the list is empty.
    /// </summary>
    private static List<string> _dbTablesList = new();

    /// <summary>
    /// Column description taken from a reader schema table. DataType decides whether
    /// GenerateSelectSql casts the column to a binary blob and how GetColumnValue and FormatValue
    /// read and render the value.
    /// </summary>
    private class ColumnInfo
    {
        public string Name { get; set; }
        public Type DataType { get; set; }
    }

    /// <summary>
    /// One row of the foreign-key query in GetForeignKeyConstraints. A key over several columns
    /// produces several objects that share the same Name, one per column pair.
    /// </summary>
    private class ForeignKeyConstraint
    {
        public string Name { get; set; }
        public string SourceTable { get; set; }
        public string SourceColumn { get; set; }
        public string TargetTable { get; set; }
        public string TargetColumn { get; set; }
        public string UpdateRule { get; set; }
        public string DeleteRule { get; set; }


        public override string ToString()
        {
            return $"{Name}: {SourceTable}.{SourceColumn} → {TargetTable}.{TargetColumn} " +
                   $"(ON UPDATE: {UpdateRule}, ON DELETE: {DeleteRule})";
        }
    }

    /// <summary>
    /// Both parameters are ref so that, after the copy, the caller's source variable points at the
    /// copy and later gbak arguments use it. File.Copy throws if destination already exists.
    /// </summary>
    internal static void CopyToTempFile(ref string source, ref string destination)
    {
        File.Copy(source, destination);
        source = destination;
    }

    /// <summary>
    /// Returns the backup path it chose, even when gbak produced nothing, or an empty string when
    /// the input file does not exist. The caller's outputFileName is used as is when given;
    /// otherwise a timestamped name is built next to the input.
    /// </summary>
    public static string DbBackup(string inputFileName, string outputFileName = "")
    {
        string result = string.Empty;

        if (File.Exists(inputFileName))
        {
            result = outputFileName.IsNullOrEmpty() ? CreateBackupName(inputFileName) : outputFileName;

            var extension = Path.GetExtension(inputFileName).ToLower();

            // Example: "Lab.FDB5" lowers to ".fdb5" and selects the new gbak; "Lab.fdb" or any
            // other extension selects the old one.
            var gbakPath = extension.ToLower().Equals(Fdb5FileExtension)
                ? Gbak5Path
                : Gbak2Path;

            // The temporary copy keeps the original extension and sits in the same directory, so
            // gbak sees the same kind of file and no cross-volume copy is needed.
            var tempInputFile = Path.Combine(Path.GetDirectoryName(inputFileName) ?? "", Guid.NewGuid().ToString() + extension);

            var isTempFileExists = false;
            var secondTime = false;

            // Opening the file for reading is only a probe, closed at once: if it throws, for
            // example because another process holds the file, the backup runs from a copy instead.
            try
            {
                File.OpenRead(inputFileName).Dispose();
            }
            catch (Exception)
            {
                CopyToTempFile(ref inputFileName, ref tempInputFile);
                isTempFileExists = true;
            }

            var startInfo = new ProcessStartInfo
            {
                Arguments = $" -b \"{inputFileName}\"  \"{result}\" -user {UserName} -pass {Password}",
                Verb = "",
                FileName = gbakPath,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            // proc keeps a reference to the same ProcessStartInfo, so changing startInfo.Arguments
            // inside the loop takes effect on the next Start.
            var proc = new Process { StartInfo = startInfo };

            // gbak runs at most twice. If the first run leaves no output file, the input is copied
            // to the temporary name, unless the probe has already made that copy, and gbak is
            // started once more against the copy. secondTime ends the loop after that second run
            // whatever its outcome.
            do
            {
                proc.Start();
                proc.WaitForExit();

                if (File.Exists(result) || secondTime)
                {
                    break;
                }

                if (!isTempFileExists)
                {
                    CopyToTempFile(ref inputFileName, ref tempInputFile);
                }

                isTempFileExists = true;
                secondTime = true;
                startInfo.Arguments = $" -b \"{inputFileName}\"  \"{result}\" -user {UserName} -pass {Password}";
            }
            while (true);

            // The temporary copy is removed only after gbak has finished with it.
            if (isTempFileExists)
            {
                File.Delete(tempInputFile);
            }
        }

        return result;
    }

    /// <summary>
    /// Always restores with the new gbak, so the result is a new-format file. Example:
    /// "D:\b\Lab.fbk" with no output name gives "D:\b\Lab.fdb5", or "Lab(1).fdb5" if that file
    /// exists. The path is returned even if gbak fails; it is empty only when the backup file is
    /// missing.
    /// </summary>
    public static string DbRestore(string fileName, string outputFileName = "")
    {
        var result = "";

        if (File.Exists(fileName))
        {
            result = CreateRestoreName(outputFileName.IsNullOrEmpty() ? fileName : outputFileName);

            if (!result.IsNullOrEmpty())
            {
                var args = $" -c \"{fileName}\" \"{result}\" -user {UserName} -pass {Password}";

                var startInfo = new ProcessStartInfo
                {
                    Arguments = args,
                    Verb = "",
                    FileName = Gbak5Path,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                var proc = new Process { StartInfo = startInfo };

                proc.Start();
                proc.WaitForExit();
            }
        }

        return result;
    }

    /// <summary>
    /// Builds "MlBackup_&lt;name&gt;_&lt;ddMMyyyy-hhmmss&gt;.fbk" in the same directory as the
    /// database; for "C:\data\Lab.fdb" the name part is "Lab". An empty input gives an empty
    /// string.
    /// </summary>
    public static string CreateBackupName(string fileName)
    {
        var result = string.Empty;

        if (!fileName.IsNullOrEmpty())
        {
            var neededFileName = Path.GetFileNameWithoutExtension(fileName);
            var pathName = Path.GetDirectoryName(fileName);
            var dat = DateTime.Now.ToString("ddMMyyyy-hhmmss");
            var backupFile = $"MlBackup_{neededFileName}_{dat}{BackupFileExtension}";

            result = Path.Combine(pathName ?? "", backupFile);
        }

        return result;
    }

    /// <summary>
    /// Returns an empty string for an empty input; otherwise it returns an unused ".fdb5" path
    /// derived from the input name.
    /// </summary>
    public static string CreateRestoreName(string inputFileName)
    {
        return inputFileName.IsNullOrEmpty() ? "" : UpdateFileNameIfExists(inputFileName);
    }

    /// <summary>
    /// Returns one of three things. If a ".fdb5" file with the same base name already exists, its
    /// path is returned and nothing is converted. After the conversion steps run, the new file's
    /// path is returned. An empty string is returned when extraction or database creation fails or
    /// any exception escapes, in which case the helper process is killed if it is still running;
    /// the new file this call began is then removed, so a later call converts afresh.
    /// </summary>
    public static async Task<string> DbConvertToNewer(string fullFileName, FbAccessor.ExportType exportType)
    {
        var result = "";
        Process process25 = null;
        string databaseFilePath = null;

        try
        {
            if (File.Exists(fullFileName))
            {
                var pathName = Path.GetDirectoryName(fullFileName);
                var neededFileName = Path.GetFileNameWithoutExtension(fullFileName);
                var outputFileName = Path.Combine(pathName ?? "", neededFileName + Fdb5FileExtension);

                if (!File.Exists(outputFileName))
                {
                    var schemaFile = neededFileName + "_schema.sql";
                    var schemaFilePath = Path.Combine(pathName ?? "", schemaFile);
                    // In SQL mode this is the full path of the "_data.sql" file the helper writes.
                    // In memory-mapped mode it is the bare base name, used as the name of the
                    // memory-mapped file that ProcessMemoryFile opens.
                    var dataFilePath = exportType != FbAccessor.ExportType.FileNameSql
                        ? neededFileName
                        : Path.Combine(pathName ?? "", neededFileName + "_data.sql");
                    var completeFlagPath = Path.Combine(pathName ?? "", "export_complete.flag");
                    var errorLogPath = Path.Combine(pathName ?? "", "export_error.log");

                    // The old-format connection string uses the firebird2 client library; the
                    // helper process receives it, and this process never opens the old file
                    // itself.
                    var connString25Version = CreateConnectionString(fullFileName);

                    if (ExtractSchema(fullFileName, schemaFilePath))
                    {
                        // The table names must be read here, before ImportSchemaToDatabase runs,
                        // because a successful import deletes the schema script.
                        GetDatabaseTablesNames(schemaFilePath);

                        // Create new database for v5.0
                        var outFile = neededFileName + Fdb5FileExtension;
                        databaseFilePath = Path.Combine(pathName ?? "", outFile);
                        var connString5Version = CreateConnectionString(databaseFilePath, true);

                        if (CreateNewDatabase(databaseFilePath) &&
                            ImportSchemaToDatabase(databaseFilePath, schemaFilePath))
                        {
                            // Remove foreign key constraints from database / need to insert data without referential integrity.
                            var foreignKeys = GetForeignKeyConstraints(connString5Version);

                            RemoveDatabaseConstraints(connString5Version, foreignKeys);

                            // Start Firebird 2.5 server via named pipes
                            var server25Name = "Firebird25Pipe";

                            // The Exited handler is attached before Start so that an immediate
                            // exit is still observed; the handler disposes the Process object
                            // itself.
                            process25 = CreateFbProcess(server25Name, connString25Version);
                            process25.EnableRaisingEvents = true;
                            process25.Exited += FbProcessOnExited;
                            process25.Start();

                            // Wait 1sec for server to start
                            await Task.Delay(1000);

                            // The fixed one-second delay gives the helper time to create its pipe
                            // server. ConnectAsync then waits up to three more seconds before
                            // throwing TimeoutException.
                            await using var client = new NamedPipeClientStream(".", server25Name, PipeDirection.InOut,
                                PipeOptions.None);

                            try
                            {
                                await client.ConnectAsync(3000);

                                // Export data from Firebird 2.5 server
                                if (client.IsConnected)
                                {
                                    IoC.Get<ILogger>().Warn("Connected to Firebird 2.5 server.");

                                    // commandsCount cycles from 0 to 49, so every 50th table
                                    // triggers an export and ExportTables empties exportList for
                                    // the next batch. Example: with 120 tables, two batches of 50
                                    // are sent inside the loop and the remaining 20 after it.
                                    var batchSize = 50;
                                    var commandsCount = 0;

                                    var exportList = new List<string>();

                                    foreach (var tableName in _dbTablesList)
                                    {
                                        exportList.Add(tableName);
                                        commandsCount = (commandsCount + 1) % batchSize;

                                        if (commandsCount != 0) continue;

                                        await ExportTables(dataFilePath, exportList, client, exportType);

                                        // Waiting for result
                                        if (exportType == FbAccessor.ExportType.FileNameSql)
                                        {
                                            // In SQL mode the next batch is not sent until the
                                            // completion flag or error log appears.
                                            await WaitForFileExportCompletion();
                                        }

                                        if (exportType == FbAccessor.ExportType.MemoryMappedFile)
                                        {
                                            // In memory-mapped mode the statements for this batch
                                            // are executed against the new database as the helper
                                            // fills each block, and the call returns when the
                                            // helper sends its end marker.
                                            await ProcessMemoryFile(dataFilePath, exportList, connString5Version);
                                        }
                                    }

                                    // Sends the tables left over after the last full batch of 50;
                                    // if the count was an exact multiple of 50, exportList is
                                    // already empty and nothing more is sent.
                                    if (exportList.Any())
                                    {
                                        // Export tables
                                        await ExportTables(dataFilePath, exportList, client, exportType);

                                        // Waiting for result
                                        if (exportType == FbAccessor.ExportType.FileNameSql)
                                        {
                                            await WaitForFileExportCompletion();
                                        }

                                        if (exportType == FbAccessor.ExportType.MemoryMappedFile)
                                        {
                                            await ProcessMemoryFile(dataFilePath, exportList, connString5Version);
                                        }
                                    }
                                }
                                else
                                {
                                    IoC.Get<ILogger>().Warn("Failed to connect to Firebird 2.5 server.");
                                }
                            }
                            catch (TimeoutException)
                            {
                            }
                            catch (IOException)
                            {
                            }

                            // Send exit command
                            await SendMessageAsync(client, "Exit");

                            // In SQL mode the whole data file is imported only after all batches
                            // are written and the helper has been told to exit.
                            if (exportType == FbAccessor.ExportType.FileNameSql)
                            {
                                // Import exported data into Firebird 5.0 server
                                ExecuteSqlFile(connString5Version, dataFilePath);
                            }

                            RestoreDatabaseConstraints(connString5Version, foreignKeys);

                            // The result is set here whether or not any rows were transferred.
                            result = databaseFilePath;
                        }
                    }
                }
                else
                {
                    result = outputFileName;
                }
            }
        }
        catch (Exception e)
        {
            IoC.Get<ILogger>().Warn("Error occurred: " + e.Message);

            // The Exited handler disposes the helper's process, after which HasExited throws:
            // it has ended then, and there is nothing to kill.
            try
            {
                if (process25 != null && !process25.HasExited)
                {
                    process25.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        // Clears pooled connections so no pooled connection stays open on the old or new database
        // file after the call.
        FbConnection.ClearAllPools();

        // A failed conversion leaves no new file behind for a later call to take as converted;
        // one the engine still holds stays, and the call still returns the empty name.
        try
        {
            if (result.IsNullOrEmpty() && databaseFilePath != null)
            {
                File.Delete(databaseFilePath);
            }
        }
        catch (IOException e)
        {
            IoC.Get<ILogger>().Warn("Error occurred: " + e.Message);
        }

        return result;
    }


    /// <summary>
    /// Returns the default database path unchanged if the file exists; otherwise it builds one with
    /// CreateDatabase, which may return a different or empty path.
    /// </summary>
    public static string CreateDefaultDatabase()
    {
        string result = Path.Combine(Constants.CommonApplicationDataFolder,
            Constants.DefaultDatabaseFile);

        return File.Exists(result) ? result : CreateDatabase(result);
    }

    /// <summary>
    /// Creates a new-format database and fills it from the embedded "DefaultSchema.sql" and
    /// "DefaultData.sql" resources. The name first passes through UpdateFileNameIfExists, so it
    /// always ends in ".fdb5" and never overwrites an existing file. The scripts go through
    /// temporary files named "temp" and "dTemp" in the target directory. The schema file is deleted
    /// by a successful import and the data file after execution. Returns the created path, or an
    /// empty string when creation or schema import reports failure; isql failures and SQL errors
    /// throw instead.
    /// </summary>
    public static string CreateDatabase(string fullFileName)
    {
        fullFileName = UpdateFileNameIfExists(fullFileName);

        if (CreateNewDatabase(fullFileName))
        {
            var connString = CreateConnectionString(fullFileName, true);
            var schemaFileContent = ReadSchemaFile("DefaultSchema.sql");
            var dataFileContent= ReadDataFile("DefaultData.sql");
            var tempFile = Path.Combine(Path.GetDirectoryName(fullFileName), "temp");
            var tempDataFileName = Path.Combine(Path.GetDirectoryName(fullFileName), "dTemp");

            File.WriteAllText(tempFile,schemaFileContent );

            if (ImportSchemaToDatabase(fullFileName, tempFile))
            {
                // Remove foreign key constraints from database / need to insert data without referential integrity.
                var foreignKeys = GetForeignKeyConstraints(connString);

                // Dropping constraints is skipped when the schema defines no foreign keys, so no
                // connection is opened for it.
                if (foreignKeys.Any())
                {
                    RemoveDatabaseConstraints(connString, foreignKeys);
                }

                File.WriteAllText(tempDataFileName, dataFileContent);

                // Runs every INSERT from the data script in batches of transactions and rethrows
                // the first SQL error after rolling back the open batch.
                ExecuteSqlFile(connString, tempDataFileName);

                File.Delete(tempDataFileName);

                if (foreignKeys.Any())
                {
                    RestoreDatabaseConstraints(connString, foreignKeys);
                }
            }
            else
            {
                fullFileName = string.Empty;
            }
        }
        else
        {
            fullFileName = string.Empty;
        }

        return fullFileName;
    }

    /// <summary>
    /// Writes the DDL of an existing new-format database, extracted with the new isql, into
    /// "DefaultSchema.sql" next to it; this is the same file name ReadSchemaFile loads as a
    /// resource. Returns false for an empty or missing path or when isql fails.
    /// </summary>
    public static bool CreateDefaultSchema(string fullFileName)
    {
        var result = false;

        if (!fullFileName.IsNullOrEmpty() && File.Exists(fullFileName))
        {
            var schemaFile = Path.Combine(Path.GetDirectoryName(fullFileName), "DefaultSchema.sql");

            result = ExtractSchema(fullFileName, schemaFile, true);
        }

        return result;
    }

    /// <summary>
    /// Produces "DefaultData.sql" next to the given database by running the same pipe export as
    /// DbConvertToNewer in SQL mode. The helper receives a connection string for the new-format
    /// client library, and all tables from the schema file are sent in one message. Returns true
    /// only if the data file exists afterwards. Connection or export errors are written to the
    /// console and rethrown, and the pipe client is disposed in every case.
    /// </summary>
    public static async Task<bool> CreateDefaultDataFile(string fullFileName, string schemaFileName)
    {
        var result = false;

        if (!fullFileName.IsNullOrEmpty() && !schemaFileName.IsNullOrEmpty() && File.Exists(fullFileName) && File.Exists(schemaFileName))
        {
            var pathName = Path.GetDirectoryName(fullFileName);
            var dataFileName = Path.Combine(pathName, "DefaultData.sql");

            GetDatabaseTablesNames(schemaFileName);

            // Start Firebird server via named pipes
            var server5Name = "Firebird5Pipe";

            var connString = CreateConnectionString(fullFileName, true);

            var process5 = CreateFbProcess(server5Name, connString);
            process5.EnableRaisingEvents = true;
            process5.Exited += FbProcessOnExited;
            process5.Start();

            // Wait 1sec for server to start
            await Task.Delay(1000);

            var client = new NamedPipeClientStream(".", server5Name, PipeDirection.InOut,
                PipeOptions.None);
            
            try
            {
                try
                {
                    await client.ConnectAsync(3000);

                    // _dbTablesList itself is passed here, so ExportTables clears the shared list
                    // after building the message.
                    await ExportTables(dataFileName, _dbTablesList, client, FbAccessor.ExportType.FileNameSql);

                    // Waiting for result
                    await WaitForFileExportCompletion();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }

                await SendMessageAsync(client, "Exit");

                result = File.Exists(dataFileName);
            }
            finally
            {
                await client.DisposeAsync();
            }
        }

        return result;
    }

    // Process schema file: add PRIMARY KEY to the first column of CREATE TABLE statements that have none
    static void ProcessSchema(string schemaFilePath)
    {
        var statements = ParseSqlFile(schemaFilePath);
        var sqlStatements = new List<string>();

        foreach (var statement in statements)
        {
            if (string.IsNullOrWhiteSpace(statement)) continue;

            string modifiedSql = EnsurePrimaryKey(statement);
            sqlStatements.Add(modifiedSql);
        }

        File.WriteAllLines(schemaFilePath, sqlStatements);
    }

    /// <summary>
    /// Worked example: CREATE TABLE "T" (ID INTEGER NOT NULL, NAME VARCHAR(10)); has no PRIMARY
    /// KEY. The groups capture the opening part, ID, and "INTEGER NOT NULL". NOT NULL is removed
    /// from the definition, and because it was present only PRIMARY KEY is appended. The result is
    /// CREATE TABLE "T" (ID INTEGER PRIMARY KEY, NAME VARCHAR(10));. Statements that are not CREATE
    /// TABLE or do not match the pattern come back unchanged.
    /// </summary>
    static string EnsurePrimaryKey(string originalSql)
    {
        var trimmed = originalSql.Trim();

        if (!trimmed.ToUpper().StartsWith("CREATE TABLE"))
            return originalSql;

        // Any PRIMARY KEY text in the statement, whether at column or table level, leaves it
        // untouched.
        if (Regex.IsMatch(trimmed, @"PRIMARY\s+KEY", RegexOptions.IgnoreCase))
        {
            return originalSql;
        }

        // Match the full first column definition: name + type + everything until comma or closing paren
        var pattern = @"(CREATE TABLE\s+(?:""?\w+""?\.)?""?\w+""?\s*\()\s*(""?[\w_]+""?)\s+([^,\)]+)";
        var match = Regex.Match(trimmed, pattern, RegexOptions.IgnoreCase);

        if (!match.Success)
            return originalSql;

        string createPart = match.Groups[1].Value;
        string columnName = match.Groups[2].Value;
        string columnDef = match.Groups[3].Value.Trim();

        // Check if it already has NOT NULL
        bool hasNotNull = Regex.IsMatch(columnDef, @"NOT\s+NULL", RegexOptions.IgnoreCase);
        string constraint = hasNotNull ? "PRIMARY KEY" : "NOT NULL PRIMARY KEY";

        // Insert constraint after column definition
        string modified = createPart + columnName + " " + Regex.Replace(columnDef, @"NOT\s+NULL", "", RegexOptions.IgnoreCase).Trim() + " " + constraint + trimmed.Substring(match.Index + match.Length);

        Console.WriteLine("Added PRIMARY KEY to first column: " + columnName);
        return modified;
    }



    /// <summary>
    /// Returns the script split into statements, each trimmed and ending in ";", with empty pieces
    /// dropped.
    /// </summary>
    static string[] ParseSqlFile(string schemaFilePath)
    {
        var fileContent = File.ReadAllText(schemaFilePath);
        fileContent = RemoveTableComments(fileContent);

        // Split them by ';' ignoring those that  enclosed in quotes
        var commands = Regex.Split(fileContent, @";\s*(?=(?:[^']*'[^']*')*[^']*$)(?=(?:[^""]*""[^""]*"")*[^""]*$)");

        // Restore ';' removed with split
        var restoredCommands = new List<string>();
        foreach (var command in commands)
        {
            restoredCommands.Add(command + ";");
        }

        // Remove empty strings and trim
        return restoredCommands
            .ToArray()
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s))
            .ToArray();
    }

    // Remove ‘/* Table: CARDIO_TEST_BIKE, Owner: SYSDBA */’ enclosed comments
    static string RemoveTableComments(string fileContent)
    {
        return Regex.Replace(fileContent,
            @"/\*\s*Table:\s*\w+\s*,\s*Owner:\s*\w+\s*\*/", "", RegexOptions.IgnoreCase);
    }

    static string ReadDataFile(string defaultDataSql)
    {
        // Get qualified resource name
        defaultDataSql = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + defaultDataSql;

        using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(defaultDataSql);

        if (stream == null)
        {
            throw new FileNotFoundException($"Resource '{defaultDataSql}' not found.");
        }

        using var reader = new StreamReader(stream);

        return reader.ReadToEnd();
    }

    /// <summary>
    /// Same lookup as ReadDataFile: the name is prefixed with the assembly name, and a missing
    /// resource throws FileNotFoundException.
    /// </summary>
    static string ReadSchemaFile(string defaultSchemaSql)
    {
        // Get qualified resource name
        defaultSchemaSql = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + defaultSchemaSql;

        using var stream =
            System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(defaultSchemaSql);

        if (stream == null)
        {
            throw new FileNotFoundException($"Resource '{defaultSchemaSql}' not found.");
        }

        using var reader = new StreamReader(stream);

        return reader.ReadToEnd();
    }

    /// <summary>
    /// The extension is always replaced with ".fdb5", and a counter in parentheses is added until
    /// the name is free. Example: for "D:\x\Lab.fdb", when Lab.fdb5 and Lab(1).fdb5 exist, the
    /// result is D:\x\Lab(2).fdb5. An input without a directory gives a bare file name.
    /// </summary>
    public static string UpdateFileNameIfExists(string inputFileName)
    {
        var outputFileName = "";
        var pathName = Path.GetDirectoryName(inputFileName);
        var neededFileName = Path.GetFileNameWithoutExtension(inputFileName);

        outputFileName = Path.Combine(pathName ?? "", neededFileName + Fdb5FileExtension);

        var count = 1;

        while (File.Exists(outputFileName))
        {
            outputFileName = Path.Combine(pathName ?? "", $"{neededFileName}({count++}){Fdb5FileExtension}");
        }

        return outputFileName;
    }

    /// <summary>
    /// Reader side of the memory-mapped handshake, run on a thread-pool thread because WaitOne
    /// blocks. It waits up to three seconds for the helper's mapping and opens the helper's two
    /// named events. Each time DataReadyEvent fires, it reads one block and executes its statements
    /// against the new database, then sets ReadCompleteEvent so the writer can reuse the block. A
    /// block holding only the line "exportfinished", compared case-insensitively, ends the loop.
    /// An error while reading or executing a block is written to the console and rethrown, so the
    /// conversion fails instead of losing the block's rows and waiting for a signal that never
    /// comes.
    /// </summary>
    static async Task ProcessMemoryFile(string memoryFileName, List<string> exportList, string connString)
    {
        await Task.Run(async () =>
        {
            if (!await WaitForFileCreation(memoryFileName, 3000).ConfigureAwait(false))
            {
                // ReSharper disable once LocalizableElement
                throw new FileNotFoundException($"Memory mapped file '{memoryFileName}' not found.");
            }

            using var memoryHelper = MemoryMappedFile.OpenExisting(memoryFileName);
            using var dataReady = EventWaitHandle.OpenExisting("DataReadyEvent");
            using var readComplete = EventWaitHandle.OpenExisting("ReadCompleteEvent");

            Console.WriteLine("Reader ready. Waiting for data...");

            while (true)
            {
                dataReady.WaitOne();

                try
                {
                    var lines = ReadLines(memoryHelper);
                    if (lines.Count == 1)
                    {
                        if (lines.First().ToLower().Equals("exportfinished"))
                        {
                            readComplete.Set();
                            break;
                        }
                    }

                    ExecuteSqlCollection(connString, lines);

                    readComplete.Set();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        });
    }

    /// <summary>
    /// Timeouts of one second or less are raised to 1000 ms. The mapping is probed every 100 ms by
    /// opening and immediately disposing it. Because the timer does not auto-reset, Enabled turns
    /// false once the timeout elapses, and the loop then returns the result of the last probe.
    /// Example: timeOut 500 becomes 1000, so about ten probes run before false is returned.
    /// </summary>
    private static async Task<bool> WaitForFileCreation(string memoryFileName, int timeOut)
    {
        timeOut = timeOut <= 1000 ? 1000 : timeOut;

        var timer = new System.Timers.Timer(timeOut) { AutoReset = false };
        timer.Start();

        bool result;
        while (true)
        {
            try
            {
                using (MemoryMappedFile.OpenExisting(memoryFileName))
                {
                    result = true;
                }
            }
            catch (FileNotFoundException)
            {
                result = false;
            }

            if (result || !timer.Enabled)
            {
                break;
            }

            await Task.Delay(100);
        }

        return result;
    }

    /// <summary>
    /// Block layout: an Int32 line count N, then N Int32 byte lengths, then the UTF-8 bytes of all
    /// lines back to back. Example: the lines "ab" and "c" give N=2 and lengths 2 and 1; the text
    /// starts at offset 12, and the view covers 4+8+3 = 15 bytes. N=0 gives an empty list.
    /// </summary>
    private static List<string> ReadLines(MemoryMappedFile mmf)
    {
        // Read number of lines
        int numOfLines;
        using (var accessor = mmf.CreateViewAccessor(0, sizeof(int)))
        {
            numOfLines = accessor.ReadInt32(0);
        }

        // Read array of line lengths
        int lengthSize = numOfLines * sizeof(int);
        int[] lineLengths = new int[numOfLines];
        using (var accessor = mmf.CreateViewAccessor(sizeof(int), lengthSize))
        {
            for (int i = 0; i < numOfLines; i++)
            {
                lineLengths[i] = accessor.ReadInt32(i * sizeof(int));
            }
        }

        // Calculate total size needed for strings
        long totalStringSize = sizeof(int) + lengthSize + lineLengths.Sum();

        // Read strings 
        var lines = new List<string>();
        using var stringAccessor = mmf.CreateViewAccessor(0, totalStringSize);
        int stringPosition = sizeof(int) + lengthSize;

        for (int i = 0; i < numOfLines; i++)
        {
            byte[] stringData = new byte[lineLengths[i]];
            stringAccessor.ReadArray(stringPosition, stringData, 0, stringData.Length);
            lines.Add(System.Text.Encoding.UTF8.GetString(stringData));
            stringPosition += stringData.Length;
        }

        return lines;
    }

    /// <summary>
    /// Polls the current directory once a second, not the database directory. The completion flag
    /// is deleted so the next batch waits for a fresh one. The error log is left in place, so once
    /// it exists every later wait returns at once. There is no time limit: the loop ends only when
    /// one of the two files appears.
    /// </summary>
    static async Task WaitForFileExportCompletion()
    {
        while (true)
        {
            // Check for completion file
            if (File.Exists("export_complete.flag"))
            {
                File.Delete("export_complete.flag");
                break;
            }

            // Check for export error file
            if (File.Exists("export_error.log"))
            {
                break;
            }

            await Task.Delay(1000);
        }
    }

    /// <summary>
    /// Message format: "ExportTablesData|&lt;output&gt;|&lt;numeric export
    /// type&gt;|&lt;table1,table2,...&gt;". Example: output "C:\d\Lab_data.sql" with tables A and B
    /// becomes "ExportTablesData|C:\d\Lab_data.sql|&lt;n&gt;|A,B". The list is cleared after the
    /// message is built so the caller can fill it with the next batch. In SQL mode one reply is
    /// read and discarded, which keeps the next step waiting until the helper answers.
    /// </summary>
    static async Task ExportTables(string outputSqlFile, List<string> exportList, NamedPipeClientStream client,
        FbAccessor.ExportType exportType)
    {
        IoC.Get<ILogger>().Warn("Starting export of tables.");

        var message = "ExportTablesData" + '|' + outputSqlFile + '|' + (int)exportType + '|' + string.Join(',', exportList);

        exportList.Clear();

        await SendMessageAsync(client, message);

        IoC.Get<ILogger>().Warn("The message has been sent to the server.");
        IoC.Get<ILogger>().Warn("The message is " + message);

        if (exportType == FbAccessor.ExportType.FileNameSql)
        {
            await ReadMessageAsync(client);
        }
    }

    /// <summary>
    /// A single read of at most 1024 bytes: a longer reply is cut at that size, and a closed pipe
    /// gives an empty string.
    /// </summary>
    static async Task<string> ReadMessageAsync(PipeStream pipe)
    {
        byte[] buffer = new byte[1024];
        int length = await pipe.ReadAsync(buffer, 0, buffer.Length);
        return Encoding.UTF8.GetString(buffer, 0, length);
    }

    /// <summary>
    /// Writes the raw UTF-8 bytes with no length prefix or terminator and flushes them so the
    /// helper receives them at once.
    /// </summary>
    static async Task SendMessageAsync(PipeStream pipe, string message)
    {
        byte[] data = Encoding.UTF8.GetBytes(message);
        await pipe.WriteAsync(data, 0, data.Length);
        await pipe.FlushAsync();
    }

    /// <summary>
    /// Returns the process unstarted so the caller can enable and attach the Exited event before
    /// calling Start. The connection string is quoted because it contains a path.
    /// </summary>
    static Process CreateFbProcess(string serverName, string connString)
    {
        string arguments = $"-n {serverName} -c \"{connString}\"";

        var startInfo = new ProcessStartInfo
        {
            FileName = "FbApp.exe",
            Arguments = arguments,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        };

        return new Process { StartInfo = startInfo };
    }

    /// <summary>
    /// The exit code must be read before Dispose releases the process handle. Every exit code is
    /// accepted without action, also one outside FbAccessor.ExitCode such as that of a helper
    /// killed after a failed conversion: an exception here, on the thread that raises Exited,
    /// would end the program.
    /// </summary>
    private static void FbProcessOnExited(object sender, EventArgs e)
    {
        if (sender is Process process)
        {
            var exitCode = (FbAccessor.ExitCode)process.ExitCode;

            process.Exited -= FbProcessOnExited;
            process.Dispose();

            switch (exitCode)
            {
                case FbAccessor.ExitCode.Success:
                    break;
                case FbAccessor.ExitCode.FbClientNotFound:
                    break;
                case FbAccessor.ExitCode.ConstructorIvalidArgs:
                    break;
                case FbAccessor.ExitCode.DatabaseOpenFailed:
                    break;
                case FbAccessor.ExitCode.PipeOpenFailed:
                    break;
                case FbAccessor.ExitCode.TableListFailed:
                    break;
                case FbAccessor.ExitCode.PrimaryKeyFailed:
                    break;
                case FbAccessor.ExitCode.GuidsConvertFailed:
                    break;
                case FbAccessor.ExitCode.ExportTableDataFailed:
                    break;
                case FbAccessor.ExitCode.InsertStatementFailed:
                    break;
                case FbAccessor.ExitCode.GetValueFailed:
                    break;
                case FbAccessor.ExitCode.SelectSqlFailed:
                    break;
                case FbAccessor.ExitCode.ColumnListFailed:
                    break;
                case FbAccessor.ExitCode.RowCountFailed:
                    break;
                case FbAccessor.ExitCode.ExportFailed:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Drops each constraint by name on its source table, once for a key over several columns. Any
    /// exception ends the loop silently, and the remaining constraints stay in place.
    /// </summary>
    private static void RemoveDatabaseConstraints(string connectionString, List<ForeignKeyConstraint> constraints)
    {
        try
        {
            using var connection = new FbConnection(connectionString);
            connection.Open();

            foreach (var constraint in constraints.DistinctBy(c => c.Name))
            {
                using var command =
                    new FbCommand(
                        $"ALTER TABLE \"{constraint.SourceTable}\" DROP CONSTRAINT \"{constraint.Name}\";",
                        connection);

                command.ExecuteNonQuery();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Adds the constraints RemoveDatabaseConstraints dropped back once the data is loaded, with the
    /// column pairs of a key in their order. The stored rule RESTRICT is written as NO ACTION, the
    /// form the DDL takes; an error throws.
    /// </summary>
    private static void RestoreDatabaseConstraints(string connectionString, List<ForeignKeyConstraint> constraints)
    {
        using var connection = new FbConnection(connectionString);
        connection.Open();

        foreach (var key in constraints.GroupBy(c => c.Name))
        {
            var constraint = key.First();

            using var command =
                new FbCommand(
                    $"ALTER TABLE \"{constraint.SourceTable}\" ADD CONSTRAINT \"{constraint.Name}\" " +
                    $"FOREIGN KEY (\"{string.Join("\", \"", key.Select(c => c.SourceColumn))}\") " +
                    $"REFERENCES \"{constraint.TargetTable}\" (\"{string.Join("\", \"", key.Select(c => c.TargetColumn))}\") " +
                    $"ON UPDATE {constraint.UpdateRule.Replace("RESTRICT", "NO ACTION")} " +
                    $"ON DELETE {constraint.DeleteRule.Replace("RESTRICT", "NO ACTION")};",
                    connection);

            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Builds one INSERT for the current reader row, for example INSERT INTO "T" ("ID", "NAME")
    /// VALUES (5, 'O''Neil');. Columns missing from the result set are left out with a console
    /// warning, NULLs are written as NULL, and strings are read as raw bytes to match the binary
    /// cast in GenerateSelectSql.
    /// </summary>
    static string GenerateInsertStatement(string tableName, List<ColumnInfo> columns, FbDataReader reader)
    {
        var columnNames = new List<string>();
        var valuesList = new List<string>();

        foreach (var column in columns)
        {
            try
            {
                var ordinal = reader.GetOrdinal(column.Name);
                columnNames.Add($"\"{column.Name}\"");

                if (reader.IsDBNull(ordinal))
                {
                    valuesList.Add("NULL");
                }
                else
                {
                    var value = GetColumnValue(reader, ordinal, column.DataType, true);
                    valuesList.Add(FormatValue(value, column.DataType));
                }
            }
            catch (IndexOutOfRangeException)
            {
                // This can happen if the column wasn't in the result set
                Console.WriteLine($"Warning: Column '{column.Name}' not found in result set");
            }
            catch (Exception)
            {
            }
        }

        return
            $"INSERT INTO \"{tableName}\" ({string.Join(", ", columnNames)}) VALUES ({string.Join(", ", valuesList)});";
    }

    /// <summary>
    /// With getStringAsBytes, string columns, which GenerateSelectSql casts to binary blobs, are
    /// read through GetBytes: first with a null buffer to get the length, then into the array. They
    /// are decoded as Latin-1, so every byte becomes exactly one char. A read failure leaves the
    /// array empty, and the value becomes an empty string.
    /// </summary>
    private static object GetColumnValue(FbDataReader reader, int ordinal, Type dataType, bool getStringAsBytes = false)
    {
        if (dataType == typeof(string))
        {
            if (getStringAsBytes)
            {
                var blob = new byte[0];

                try
                {
                    // Get blob length
                    var length = reader.GetBytes(ordinal, 0, null, 0, 0);
                    blob = new byte[length];

                    // Read blob data
                    reader.GetBytes(ordinal, 0, blob, 0, (int)length);
                }
                catch (Exception)
                {
                }

                return Encoding.Latin1.GetString(blob);
            }

            return reader.GetString(ordinal);
        }

        if (dataType == typeof(int))
            return reader.GetInt32(ordinal);

        if (dataType == typeof(long))
            return reader.GetInt64(ordinal);

        if (dataType == typeof(decimal))
            return reader.GetDecimal(ordinal);

        if (dataType == typeof(DateTime))
            return reader.GetDateTime(ordinal);

        if (dataType == typeof(bool))
            return reader.GetBoolean(ordinal);

        if (dataType == typeof(byte[]))
            return reader.GetValue(ordinal);

        return reader.GetValue(ordinal);
    }

    /// <summary>
    /// Strings, dates and Guids are quoted with embedded single quotes doubled. Booleans become 1 or
    /// 0, byte arrays become x'&lt;hex&gt;' (for example bytes 0A FF give x'0AFF'), and all other
    /// values are written as text. Dates and numbers take the invariant culture, so the statement
    /// reads the same on any system: 12/31/2024 13:45:07, 1.5.
    /// </summary>
    private static string FormatValue(object value, Type dataType)
    {
        if (value == null || value == DBNull.Value)
            return "NULL";

        // Строковые значения и даты (тип требует заключения в кавычки)
        if (dataType == typeof(string) || dataType == typeof(DateTime) || dataType == typeof(Guid))
        {
            var str = Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''"); // Экранирование одинарных кавычек

            // Replace all instances of 180Â° with  180° in the string
            str = Regex.Replace(str, @"180Â°", "180°");

            return $"'{str}'";
        }

        // Логические значения (1 для TRUE и 0 для FALSE)
        if (dataType == typeof(bool))
            return (bool)value ? "1" : "0";

        // BLOB-поля (варианты: hex-строки или параметры)
        if (dataType == typeof(byte[]))
        {
            var bytes = (byte[])value;
            return "x'" + BitConverter.ToString(bytes).Replace("-", "") + "'";
        }

        // Все остальные типы (число, перечисления и т.д.)
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes one INSERT line per row of the table. It returns without writing when the table has
    /// no columns or no rows, and any error ends the table's export silently.
    /// </summary>
    static void ExportTableData(FbConnection connection, string tableName, StreamWriter writer)
    {
        try
        {
            var columns = GetTableColumns(connection, tableName);

            if (columns.Count == 0)
            {
                return;
            }

            var rowCount = GetTableRowCount(connection, tableName);

            if (rowCount == 0)
            {
                return;
            }

            var selectSql = GenerateSelectSql(tableName, columns);

            using var command = new FbCommand(selectSql, connection);
            using var reader = command.ExecuteReader();

            if (!reader.HasRows)
            {
                return;
            }

            int rowsProcessed = 0;
            while (reader.Read())
            {
                var insertSql = GenerateInsertStatement(tableName, columns, reader);
                writer.WriteLine(insertSql);
                rowsProcessed++;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// String columns are cast to binary blobs but keep their own names as aliases, so
    /// GetOrdinal(column.Name) still finds them. Example: ID (int) and NAME (string) in table T
    /// give SELECT "ID", CAST("NAME" AS BLOB SUB_TYPE BINARY) AS "NAME" FROM "T";. At least one
    /// column is required because the last two characters are cut to remove the trailing comma.
    /// </summary>
    static string GenerateSelectSql(string tableName, List<ColumnInfo> columns)
    {
        var columnNames = new StringBuilder("SELECT ");

        foreach (var column in columns)
        {
            if (column.DataType == typeof(string))
            {
                columnNames.Append($"CAST(\"{column.Name}\" AS BLOB SUB_TYPE BINARY) AS \"{column.Name}\", ");
            }
            else
            {
                columnNames.Append($"\"{column.Name}\", ");
            }
        }

        columnNames = columnNames.Remove(columnNames.Length - 2, 2);
        columnNames.Append($" FROM \"{tableName}\";");

        return columnNames.ToString();
    }

    /// <summary>
    /// WHERE 1=0 together with SchemaOnly returns column metadata without fetching rows. The schema
    /// table supplies ColumnName and DataType in select order, and the quoted table name must match
    /// the stored name exactly, including case.
    /// </summary>
    static List<ColumnInfo> GetTableColumns(FbConnection connection, string tableName)
    {
        var columns = new List<ColumnInfo>();

        // Use the table name directly
        using var command = new FbCommand(
            $"SELECT * FROM \"{tableName}\" WHERE 1=0",
            connection);

        using var reader = command.ExecuteReader(CommandBehavior.SchemaOnly);
        var schema = reader.GetSchemaTable();

        foreach (DataRow row in schema.Rows)
        {
            columns.Add(new ColumnInfo
            {
                Name = row["ColumnName"].ToString(),
                DataType = (Type)row["DataType"]
            });
        }

        return columns;
    }

    /// <summary>
    /// Removes every double quote in the name, for example "LAB_TEST" in quotes becomes LAB_TEST.
    /// </summary>
    static string RemoveQuotesFromTableName(string tableName)
    {
        if (tableName.Contains("\""))
        {
            tableName = tableName.Replace("\"", "");
        }

        return tableName;
    }

    /// <summary>
    /// Convert.ToInt64 accepts whatever integer type the provider returns for COUNT(*).
    /// </summary>
    static long GetTableRowCount(FbConnection connection, string tableName)
    {
        using var command = new FbCommand(
            $"SELECT COUNT(*) FROM \"{tableName}\"",
            connection);

        return Convert.ToInt64(command.ExecuteScalar());
    }


    /// <summary>
    /// Runs the new isql with the script against an existing database file. A nonzero exit throws.
    /// If Process.Start returns null, null != 0 is true, so that throws too. On success the script
    /// file is deleted, so callers must read anything they need from it first. A missing script
    /// returns false and runs nothing.
    /// </summary>
    static bool ImportSchemaToDatabase(string outputFileName, string schemaFilePath)
    {
        var result = false;

        if (File.Exists(schemaFilePath))
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = Isql5Path,
                Arguments = $"-user {UserName} -password {Password} \"{outputFileName}\" -i \"{schemaFilePath}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = Process.Start(startInfo);
            process?.WaitForExit();

            if (process?.ExitCode != 0)
            {
                throw new Exception($"Failed to import schema to {outputFileName}");
            }

            result = true;
        }

        // Clean up
        if (result && File.Exists(schemaFilePath))
        {
            File.Delete(schemaFilePath);
        }

        return result;
    }

    /// <summary>
    /// Reads the script line by line and builds a statement until a trimmed line ends with ";".
    /// Lines containing "exportfinished" anywhere are skipped. Blank lines inside a pending
    /// statement add a line break, and blank lines between statements are ignored. Statements with
    /// ~x'...'~ markers run with binary parameters. One counter covers both kinds of statement:
    /// blob statements commit when it reaches a multiple of 50, others when it reaches a multiple
    /// of 100. On error the open transaction is rolled back, earlier committed batches stay, and
    /// the exception is rethrown.
    /// </summary>
    static void ExecuteSqlFile(string connectionString, string sqlFilePath)
    {
        using var connection = new FbConnection(connectionString);
        connection.Open();

        FbTransaction transaction = null;
        var commandsProcessed = 0;
        // Accumulates the lines of the statement being built; it is reset after each executed
        // statement.
        string speCommand = string.Empty;

        try
        {
            var commandsExecuted = 0;

            using (var reader = new StreamReader(sqlFilePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.ToLower().Contains("exportfinished"))
                    {
                        continue;
                    }

                    line = line.Trim();

                    if (line.IsNullOrEmpty())
                    {
                        if (!speCommand.IsEmpty())
                        {
                            speCommand += line + Environment.NewLine;
                        }

                        continue;
                    }

                    if (line.Last() != ';')
                    {
                        speCommand += line + Environment.NewLine;
                        continue;
                    }

                    speCommand += line;

                    // A transaction is opened lazily for the first statement after each commit, so
                    // an empty script never starts one.
                    if (transaction == null)
                    {
                        transaction = connection.BeginTransaction();
                    }

                    if (speCommand.Contains("~x'"))
                    {
                        // Each ~x'HEX'~ literal becomes a named parameter, and the bytes are bound
                        // as binary so long blobs are not sent as SQL text.
                        var (bData, blobs) = FormatBlobData(speCommand);
                        speCommand = bData;

                        using var command = new FbCommand(speCommand, connection, transaction);

                        foreach (var blob in blobs)
                        {
                            using var ms = new MemoryStream(blob.Value);
                            command.Parameters.Add(blob.Key, FbDbType.Binary).Value = ms.ToArray();
                        }

                        command.ExecuteNonQuery();

                        commandsExecuted++;

                        if (commandsExecuted % 50 == 0)
                        {
                            transaction.Commit();
                            transaction.Dispose();
                            transaction = null;
                        }
                    }
                    else
                    {
                        using var command = new FbCommand(speCommand, connection, transaction);

                        commandsExecuted = ExecuteCommand(command, commandsExecuted, ref transaction);
                    }

                    speCommand = string.Empty;

                    commandsProcessed++;
                }
            }

            // Commits the final batch that did not reach the 50 or 100 threshold.
            if (transaction != null)
            {
                transaction.Commit();
            }

            Console.WriteLine($"Executed {commandsExecuted} commands successfully.");
        }
        catch (Exception ex)
        {
            if (transaction != null)
            {
                transaction.Rollback();
            }

            IoC.Get<ILogger>().Warn("Error executing commands: " + ex.Message);

            throw;
        }
        finally
        {
            transaction?.Dispose();
        }
    }

    /// <summary>
    /// Executes one block of lines received from the memory-mapped file. Lines are concatenated
    /// without separators until one ends with ";". For example, "INSERT INTO "T" ("A")" and "VALUES
    /// (1);" become INSERT INTO "T" ("A")VALUES (1);. Statements whose quoted column count differs
    /// from their value count are logged at debug level and skipped without counting. Commit
    /// thresholds and error handling are the same as in ExecuteSqlFile, and each call opens its own
    /// connection.
    /// </summary>
    static void ExecuteSqlCollection(string connectionString, List<string> sqlCommands)
    {
        using var connection = new FbConnection(connectionString);
        connection.Open();

        FbTransaction transaction = null;
        var commandsProcessed = 0;
        string singleCommand = string.Empty;

        try
        {
            var commandsExecuted = 0;
            
            string line = string.Empty;
            
            foreach (var command in sqlCommands)
            {
                line = command.Trim();

                // Add extra line for interpretation to INSERT statement
                if (string.IsNullOrWhiteSpace(line))
                {
                    if (!singleCommand.IsEmpty())
                    {
                        singleCommand += line;
                    }

                    continue;
                }

                // Make insert into one line
                if (line.Last() != ';')
                {
                    singleCommand += line;

                    continue;
                }

                singleCommand += line;

                IoC.Get<ILogger>().Debug($"{singleCommand}");
                
                // This check runs before a transaction is opened, so a skipped statement never
                // starts a transaction.
                if (!ColumnsAndValuesVerified(singleCommand))
                {
                    IoC.Get<ILogger>().Debug($"[DataHelper] > Number of columns and values mismatch.");
                    
                    singleCommand = string.Empty;
                    
                    continue;
                }

                if (transaction == null)
                {
                    transaction = connection.BeginTransaction();
                }
                
                if (singleCommand.Contains("~x'"))
                {
                    var (bData, blobs) = FormatBlobData(singleCommand);
                    singleCommand = bData;

                    using var cmd = new FbCommand(singleCommand, connection, transaction);

                    foreach (var blob in blobs)
                    {
                        using var ms = new MemoryStream(blob.Value);
                        cmd.Parameters.Add(blob.Key, FbDbType.Binary).Value = ms.ToArray();
                    }

                    cmd.ExecuteNonQuery();

                    commandsExecuted++;

                    if (commandsExecuted % 50 == 0)
                    {
                        transaction.Commit();
                        transaction.Dispose();
                        transaction = null;
                    }
                }
                else
                {
                    using var cmd = new FbCommand(singleCommand, connection, transaction);

                    commandsExecuted = ExecuteCommand(cmd, commandsExecuted, ref transaction);
                }

                // Reset single command line string
                singleCommand = string.Empty;

                commandsProcessed++;
            }

            if (transaction != null)
            {
                transaction.Commit();
            }

            Console.WriteLine($"Executed {commandsExecuted} commands successfully.");
        }
        catch (Exception ex)
        {
            if (transaction != null)
            {
                transaction.Rollback();
            }

            IoC.Get<ILogger>().Warn("Error executing commands: " + ex.Message);

            throw;
        }
        finally
        {
            transaction?.Dispose();
        }
    }

    /// <summary>
    /// True only when both counts are equal and nonzero. Example: INSERT INTO "T" ("A", "B") VALUES
    /// (1, 'x,y'); has two quoted columns and two values because the comma inside quotes is
    /// ignored. Column names must be in double quotes: unquoted names count as zero, so such
    /// statements fail the check.
    /// </summary>
    static bool ColumnsAndValuesVerified(string sqlInsertString)
    {
        var columnsCount = CountColumnNames(sqlInsertString);
        var valuesCount = CountValues(sqlInsertString);

        return columnsCount == valuesCount && columnsCount > 0;
    }

    /// <summary>
    /// The column section runs from the first "(" in the statement to the next ")".
    /// </summary>
    static int CountColumnNames(string input)
    {
        int start = input.IndexOf('(') + 1;
        int end = input.IndexOf(')', start);
        
        if (start < 0 || end < 0)
            return 0;

        string columnSection = input.Substring(start, end - start).Trim();

        return CountQuotedStrings(columnSection);
    }

    /// <summary>
    /// Counts opening double quotes only, so "A", "B" gives 2; text outside quotes is not counted.
    /// </summary>
    private static int CountQuotedStrings(string input)
    {
        int count = 0;
        bool inQuote = false;

        for (int i = 0; i < input.Length; i++)
        {
            if (input[i] == '"')
            {
                if (!inQuote)
                {
                    count++;
                    inQuote = true;
                }
                else
                {
                    inQuote = false;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// The value section runs from the first "(" after the first "VALUES" to the last ")" in the
    /// statement, so a trailing ");" is handled.
    /// </summary>
    static int CountValues(string input)
    {
        int valuesIndex = input.IndexOf("VALUES", StringComparison.OrdinalIgnoreCase);

        if (valuesIndex < 0) return 0;

        int start = input.IndexOf('(', valuesIndex) + 1;
        int end = input.LastIndexOf(')');

        if (start < 0 || end < 0) return 0;

        string valuesSection = input.Substring(start, end - start).Trim();

        return CountValuesInSection(valuesSection);
    }
    
    /// <summary>
    /// A value ends at each comma outside single quotes and outside nested parentheses, so CAST(x
    /// AS DECIMAL(10,2)) counts once. A doubled '' toggles the quote state twice and leaves it
    /// unchanged; a backslash escapes nothing, as in SQL, so 'C:\data\' ends at its last quote.
    /// The last value is counted only when the section does not end in a comma: "1, 2" gives 2,
    /// "1," gives 1, and an empty section gives 0.
    /// </summary>
    static int CountValuesInSection(string input)
    {
        int valuesCount = 0;
        bool inQuotes = false;
        int parenthesesDepth = 0;
        int lastCommaPos = -1;

        for (int i = 0; i < input.Length; i++)
        {
            char currentChar = input[i];

            // Handle quote toggling
            if (currentChar == '\'')
            {
                inQuotes = !inQuotes;
                continue;
            }

            // Only process non-quoted characters
            if (!inQuotes)
            {
                if (currentChar == '(')
                {
                    parenthesesDepth++;
                }
                else if (currentChar == ')')
                {
                    parenthesesDepth--;
                }
                else if (currentChar == ',' && parenthesesDepth == 0)
                {
                    // Found a valid value separator at root level
                    valuesCount++;
                    lastCommaPos = i;
                }
            }
        }

        // Account for the last value (which isn't followed by a comma)
        if (lastCommaPos < input.Length - 1) valuesCount++;

        return valuesCount;
    }

    /// <summary>
    /// Commits and clears the caller's transaction through ref when the running count reaches a
    /// multiple of 100, so the caller opens a new one for the next statement. It returns the
    /// incremented count.
    /// </summary>
    private static int ExecuteCommand(FbCommand command, int commandsExecuted, ref FbTransaction transaction)
    {
        command.ExecuteNonQuery();

        commandsExecuted++;

        if (commandsExecuted % 100 == 0)
        {
            transaction.Commit();
            transaction.Dispose();
            transaction = null;
        }

        return commandsExecuted;
    }

    private static (string modifiedString, Dictionary<string, byte[]> guids) FormatGuidData(string command)
    {
        var extractedGuids = new Dictionary<string, byte[]>();

        var parts = command.Split(new[] { "gu'" }, StringSplitOptions.None);

        if (parts.Length > 1)
        {
            for (int i = 1; i < parts.Length; i++)
            {
                var partParts = parts[i].Split('\'');
                var guid = Guid.Parse(partParts[0]).ToByteArray();

                var key = $"@guidParam{i}";
                parts[i] = key + partParts[1];

                extractedGuids.Add(key, guid);
            }

            command = string.Join("", parts);

            return (command, extractedGuids);
        }

        return (command, new Dictionary<string, byte[]>());
    }

    private static (string modifiedString, Dictionary<string, byte[]> blobs) FormatBlobData(string command)
    {
        var extractedBlobs = new Dictionary<string, byte[]>();

        var parts = command.Split(new[] { "~x'" }, StringSplitOptions.None);

        if (parts.Length > 1)
        {
            for (int i = 1; i < parts.Length; i++)
            {
                var partParts = parts[i].Split("'~");
                string hexString = partParts[0];

                byte[] blob = Enumerable.Range(0, hexString.Length / 2)
                    .Select(x => Convert.ToByte(hexString.Substring(x * 2, 2), 16))
                    .ToArray();

                var key = $"@blobParam{i}";
                parts[i] = key + partParts[1];

                extractedBlobs.Add(key, blob);
            }

            command = string.Join("", parts);

            return (command, extractedBlobs);
        }

        return (command, new Dictionary<string, byte[]>());
    }

    /// <summary>
    /// Returns false when opening the connection throws for any reason; the connection is closed
    /// again right away.
    /// </summary>
    private static bool TestConnection(string connectionString)
    {
        var result = true;

        try
        {
            using var connection = new FbConnection(connectionString);
            connection.Open();
        }
        catch (Exception)
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// ServerType=1 selects the embedded engine, loaded from the fbclient.dll in the firebird5 or
    /// firebird2 folder under the application base directory. The string also fixes dialect 3, the
    /// UTF8 charset and the same login as the tool constants.
    /// </summary>
    private static string CreateConnectionString(string databasePath, bool version5 = false)
    {
        var fbClientPath = version5 ? 
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"firebird5", "fbclient.dll") :
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"firebird2", "fbclient.dll");

        return $"User=SYSDBA;Password=masterkey;Database={databasePath};ServerType=1;Dialect=3;Charset=UTF8;" +
               $"ClientLibrary={fbClientPath};";
    }

    /// <summary>
    /// Pipes a CREATE DATABASE statement to the new isql through standard input, doubling single
    /// quotes in the path. Disposing the writer closes standard input, so isql reaches end of input
    /// and exits. A nonzero exit code is logged and throws, so false is never returned from here.
    /// </summary>
    private static bool CreateNewDatabase(string outputFileName)
    {
        var result = false;

        var command = $"CREATE DATABASE '{outputFileName?.Replace("'", "''")}' USER '{UserName}' PASSWORD '{Password}' PAGE_SIZE 8192 DEFAULT CHARACTER SET UTF8;";

        var startInfo = new ProcessStartInfo
        {
            FileName = Isql5Path,
            Arguments = $"-user {UserName} -password {Password}",
            RedirectStandardInput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using (var process = Process.Start(startInfo))
        {
            if (process != null)
            {
                using (var writer = process.StandardInput)
                {
                    writer.WriteLine(command);
                    writer.WriteLine("QUIT;");
                }

                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    IoC.Get<ILogger>().Error($"Failed to create database at {outputFileName}");

                    throw new Exception($"Failed to create database at {outputFileName}");
                }
            }

            result = true;
        }

        return result;
    }

    /// <summary>
    /// Scans the script line by line and takes the third space-separated token of each line that
    /// starts with CREATE TABLE, skipping the HIBERNATE_UNIQUE_KEY table and removing quotes.
    /// Example: CREATE TABLE "PATIENT" (... yields PATIENT. The list is cleared only when the file
    /// exists; a missing file leaves the previous names in place.
    /// </summary>
    private static void GetDatabaseTablesNames(string schemaFilePath)
    {
        if (File.Exists(schemaFilePath))
        {
            _dbTablesList.Clear();

            using (var reader = new StreamReader(schemaFilePath))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!line.Contains("HIBERNATE_UNIQUE_KEY", StringComparison.OrdinalIgnoreCase))
                        {
                            var tableName = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2];
                            tableName = RemoveQuotesFromTableName(tableName);
                            _dbTablesList.Add(tableName);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs isql with -ex, which prints the database DDL to standard output, using the old or new
    /// tool according to version5. The output is copied byte for byte into the schema file before
    /// WaitForExit, so isql never blocks on a full output pipe. A nonzero exit leaves the file
    /// written but returns false, and exceptions are logged and also give false.
    /// </summary>
    private static bool ExtractSchema(string fullFileName, string schemaFilePath, bool version5 = false)
    {
        var result = false;

        if (File.Exists(fullFileName))
        {
            // Extract schema using Firebird ISQL
            var exeFile = version5 ? Isql5Path : Isql2Path;
            var arguments = $"-user {UserName} -pass {Password} \"{fullFileName}\" -ex";

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = exeFile,
                Arguments = arguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    // Save schema to file
                    using (StreamWriter writer = new StreamWriter(schemaFilePath))
                    {
                        process.StandardOutput.BaseStream.CopyTo(writer.BaseStream);
                    }

                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        IoC.Get<ILogger>().Error("Error occurred during schema export");
                    }
                    else
                    {
                        IoC.Get<ILogger>().Info($"Schema successfully exported to {schemaFilePath}");
                        
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogger>().Error(e.Message);
            }
        }

        return result;
    }

    /// <summary>
    /// Reads every foreign key from the system tables: the constraint name, source and target table
    /// and column, and update and delete rules. Columns are matched by position in the two index
    /// segment lists, so a key over several columns yields one row per column pair, ordered by
    /// table, constraint and position. TRIM removes the padding of fixed-width system names, which
    /// keeps the later DROP CONSTRAINT names exact.
    /// </summary>
    private static List<ForeignKeyConstraint> GetForeignKeyConstraints(string connectionString)
    {
        var constraints = new List<ForeignKeyConstraint>();

        string query = @"
            SELECT
                TRIM(rc.RDB$CONSTRAINT_NAME) AS foreign_key_name,
                TRIM(rc.RDB$RELATION_NAME) AS source_table,
                TRIM(s.RDB$FIELD_NAME) AS source_column,
                TRIM(refrel.RDB$RELATION_NAME) AS target_table,
                TRIM(refseg.RDB$FIELD_NAME) AS target_column,
                TRIM(refcon.RDB$UPDATE_RULE) AS on_update,
                TRIM(refcon.RDB$DELETE_RULE) AS on_delete
            FROM 
                RDB$RELATION_CONSTRAINTS rc
                JOIN RDB$REF_CONSTRAINTS refcon ON rc.RDB$CONSTRAINT_NAME = refcon.RDB$CONSTRAINT_NAME
                JOIN RDB$RELATION_CONSTRAINTS refrel ON refcon.RDB$CONST_NAME_UQ = refrel.RDB$CONSTRAINT_NAME
                JOIN RDB$INDEX_SEGMENTS s ON s.RDB$INDEX_NAME = rc.RDB$INDEX_NAME
                JOIN RDB$INDEX_SEGMENTS refseg ON refseg.RDB$INDEX_NAME = refrel.RDB$INDEX_NAME
            WHERE 
                rc.RDB$CONSTRAINT_TYPE = 'FOREIGN KEY'
                AND s.RDB$FIELD_POSITION = refseg.RDB$FIELD_POSITION
            ORDER BY 
                rc.RDB$RELATION_NAME, 
                rc.RDB$CONSTRAINT_NAME, 
                s.RDB$FIELD_POSITION";

        using (var connection = new FbConnection(connectionString))
        using (var command = new FbCommand(query, connection))
        {
            connection.Open();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var constraint = new ForeignKeyConstraint
                    {
                        Name = reader["foreign_key_name"].ToString(),
                        SourceTable = reader["source_table"].ToString(),
                        SourceColumn = reader["source_column"].ToString(),
                        TargetTable = reader["target_table"].ToString(),
                        TargetColumn = reader["target_column"].ToString(),
                        UpdateRule = reader["on_update"].ToString(),
                        DeleteRule = reader["on_delete"].ToString()
                    };

                    constraints.Add(constraint);
                }
            }
        }

        return constraints;
    }
}
