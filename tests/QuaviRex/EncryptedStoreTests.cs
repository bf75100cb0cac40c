using System;
using System.Collections.Generic;
using System.IO;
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
	}
}
