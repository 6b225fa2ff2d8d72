using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
    public class DataItemTests
    {
        public class Person : DataRecord
        {
            public string Name;
            public long Age;
        }

        public interface IPerson : IDataItem { }

        public class PersonItem : DataItem<Person>, IPerson
        {
            public PersonItem(Person record) : base(record) { }
        }

        [Fact]
        public void EditsAreAcceptedAndDeletesRejectedWithTheirEvents()
        {
            var list = new DataItemList<PersonItem, IPerson>();
            var events = new List<string>();
            list.ItemChanged += (s, e) => events.Add("changed:" + e.Action);
            list.ItemCommited += (s, e) => events.Add("commited:" + e.ItemState);
            var ann = new PersonItem(new Person { Name = "Ann", Age = 30 });
            var bob = new PersonItem(new Person { Name = "Bob", Age = 40 });
            list.Add(ann);
            list.Add(bob);
            Assert.Equal(2, list.GetChanges(DataItemState.Added).Length);
            list.AcceptChanges();
            Assert.Equal(DataItemState.Unchanged, ann.ItemState);
            events.Clear();

            ann.BeginEdit();
            ann.Record.Age = 31;
            ann.EndEdit();
            Assert.Equal(DataItemState.Modified, ann.ItemState);
            Assert.Equal(30, ann.OriginalRecord.Age);
            ann.AcceptChanges();
            Assert.Equal(DataItemState.Unchanged, ann.ItemState);
            Assert.Equal(31, ann.Record.Age);

            bob.Delete();
            Assert.Equal(DataItemState.Deleted, bob.ItemState);
            bob.RejectChanges();
            Assert.Equal(DataItemState.Unchanged, bob.ItemState);
            Assert.Equal("Bob", bob.Record.Name);
            Assert.Equal(2, list.Count);

            Assert.Equal(new[] { "changed:Change", "changed:Commit", "commited:Modified", "changed:Delete", "changed:Rollback" }, events);
        }

        [Fact]
        public void AnEditedItemThatIsDeletedAndRejectedGetsItsOriginalBack()
        {
            var list = new DataItemList<PersonItem, IPerson>();
            var ann = new PersonItem(new Person { Name = "Ann", Age = 30 });
            list.Add(ann);
            list.AcceptChanges();
            ann.BeginEdit();
            ann.Record.Age = 31;
            ann.EndEdit();

            ann.Delete();
            ann.RejectChanges();
            Assert.Equal(DataItemState.Unchanged, ann.ItemState);
            Assert.Equal(30, ann.Record.Age);
        }

        [Fact]
        public void SqliteHelperReadsRowsBackAsRecords()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
            try
            {
                using (var db = new SqliteHelper(file))
                {
                    db.ExecuteNonQuery("CREATE TABLE people (Name TEXT, Age INTEGER)");
                    foreach (var p in new[] { new Person { Name = "Ann", Age = 30 }, new Person { Name = "Bob", Age = 40 } })
                        db.ExecuteNonQuery("INSERT INTO people VALUES (@name, @age)", new SQLiteParameter("@name", p.Name), new SQLiteParameter("@age", p.Age));
                    Assert.True(db.TableExists("people"));

                    List<Person> older = db.ExecuteDataList<Person>("SELECT * FROM people WHERE Age > @age", new SQLiteParameter("@age", 35));
                    Assert.Single(older);
                    Assert.Equal("Bob", older[0].Name);
                    Assert.Equal(40, older[0].Age);
                }
                Assert.False(SqliteHelper.IsEncryptedDB(file, out bool exists));
                Assert.True(exists);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnUnchangedRecordLeavesNoRowForAnAdapterToInsert()
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(long));
            var ann = new Person { Name = "Ann", Age = 30 };
            new ZALRELIN.Serialization.DataSerializer(typeof(Person), table).Serialize(ann, ann, DataItemState.Unchanged);
            Assert.Null(table.GetChanges());
        }
    }
}
