using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// The encrypted store (Database.CreateConnectionEncrypted, CreateDatabase, CreateTable) against the native SQLite3MC
	/// library the build copies. OpenDatabase itself reaches QuaviRex.App, so the private steps are called directly.
	/// </summary>
	public class EncryptedStoreTests : IDisposable
	{
		private readonly string sFolder = Path.Combine(Path.GetTempPath(), "EncryptedStoreTests_" + Guid.NewGuid().ToString("N"));

		public EncryptedStoreTests()
		{
			Directory.CreateDirectory(sFolder);
		}

		public void Dispose()
		{
			SqliteConnection.ClearAllPools();
			System.Data.SQLite.SQLiteConnection.ClearAllPools();
			Directory.Delete(sFolder, true);
		}

		private static object Call(QuaviRex.Database.Database db, string sMethod, params object[] args)
		{
			return typeof(QuaviRex.Database.Database).GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(db, args);
		}

		private static void Execute(SqliteConnection connection, string sql)
		{
			new SqliteCommand(sql, connection).ExecuteNonQuery();
		}

		// An existing encrypted file opens again with its password, also one holding a quote.
		[Fact]
		public void EncryptedFileReopensWithItsPassword()
		{
			using (SqliteConnection created = (SqliteConnection)Call(new QuaviRex.Database.Database(sFolder, "store.db", "it's secret"), "CreateConnectionEncrypted"))
			{
				Execute(created, "CREATE TABLE notes (text TEXT); INSERT INTO notes VALUES ('kept');");
			}
			SqliteConnection.ClearAllPools();
			Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(sFolder, "store.db")), 0, 15));

			using (SqliteConnection reopened = (SqliteConnection)Call(new QuaviRex.Database.Database(sFolder, "store.db", "it's secret"), "CreateConnectionEncrypted"))
			{
				Assert.Equal("kept", new SqliteCommand("SELECT text FROM notes", reopened).ExecuteScalar());
			}
		}

		// A copy target opened for cloning gets each source table from the source's own CREATE SQL (EncryptDecrypt).
		[Fact]
		public void CloneTargetTakesTheSourceTables()
		{
			var source = new QuaviRex.Database.Database(sFolder, "plain.db");
			Call(source, "CreateDatabase");
			var lsCreateSQL = new List<string>();
			using (var reader = new System.Data.SQLite.SQLiteCommand("SELECT sql FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%'",
				(System.Data.SQLite.SQLiteConnection)typeof(QuaviRex.Database.Database).GetField("DBConnection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source)).ExecuteReader())
			{
				while (reader.Read())
					lsCreateSQL.Add(reader.GetString(0));
			}
			Assert.NotEmpty(lsCreateSQL);

			var target = new QuaviRex.Database.Database(sFolder, "encrypted.db", "secret");
			typeof(QuaviRex.Database.Database).GetField("OpeningForCloning", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, true);
			Call(target, "CreateDatabase");
			foreach (string sCreateSQL in lsCreateSQL)
				Call(target, "CreateTable", sCreateSQL);
		}

		// A contact row with a BLOB column goes into the encrypted store and back out through EncryptDecrypt's statements:
		// select * into a DataTable (GetRecords' adapter on the plain store; on the encrypted one ToDataTable's column types
		// and DataTable.Load), then an insert of every column. GetRecords and AddRecord log through QuaviRex.Log, which does
		// not load under Mono, so their statements are taken here.
		[Fact]
		public void ContactRowSurvivesEncryptAndDecrypt()
		{
			var plain = new QuaviRex.Database.Database(sFolder, "plain.db");
			var encrypted = new QuaviRex.Database.Database(sFolder, "encrypted.db", "secret");
			var decrypted = new QuaviRex.Database.Database(sFolder, "decrypted.db");
			foreach (var db in new[] { plain, encrypted, decrypted })
				Call(db, "CreateDatabase");
			new System.Data.SQLite.SQLiteCommand("INSERT INTO contacts (lastName, pictureLocSquare) VALUES ('Kept', X'0102')", (System.Data.SQLite.SQLiteConnection)Connection(plain)).ExecuteNonQuery();

			Insert(Connection(encrypted), SelectAll(Connection(plain)));
			Insert(Connection(decrypted), SelectAll(Connection(encrypted)));

			DataRow row = SelectAll(Connection(decrypted)).Rows.Cast<DataRow>().Single();
			Assert.Equal("Kept", row["lastName"]);
			Assert.Equal(new byte[] { 1, 2 }, row["pictureLocSquare"]);
		}

		private static DbConnection Connection(QuaviRex.Database.Database db)
		{
			return (DbConnection)typeof(QuaviRex.Database.Database).GetField("DBConnection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db);
		}

		private static DataTable SelectAll(DbConnection connection)
		{
			var table = new DataTable();
			using (DbCommand command = connection.CreateCommand())
			{
				command.CommandText = "select * from contacts";
				if (command is System.Data.SQLite.SQLiteCommand)
					new System.Data.SQLite.SQLiteDataAdapter((System.Data.SQLite.SQLiteCommand)command).Fill(table);
				else
					using (DbDataReader reader = command.ExecuteReader())
					{
						foreach (DataRow schema in reader.GetSchemaTable().Rows)
							table.Columns.Add((string)schema["ColumnName"], (Type)typeof(QuaviRex.Database.BaseTable).GetMethod("ToColumnType", BindingFlags.Static | BindingFlags.NonPublic)
								.Invoke(null, new[] { schema["DataTypeName"], schema["DataType"] }));
						table.Load(reader);
					}
			}
			return table;
		}

		private static void Insert(DbConnection connection, DataTable rows)
		{
			foreach (DataRow row in rows.Rows)
				using (DbCommand command = connection.CreateCommand())
				{
					foreach (DataColumn column in rows.Columns)
					{
						DbParameter parameter = command.CreateParameter();
						parameter.ParameterName = "@" + column.ColumnName;
						parameter.Value = row[column];
						command.Parameters.Add(parameter);
					}
					command.CommandText = "insert into contacts (" + string.Join(",", rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName))
						+ ") values (" + string.Join(",", rows.Columns.Cast<DataColumn>().Select(c => "@" + c.ColumnName)) + ")";
					command.ExecuteNonQuery();
				}
		}
	}
}
