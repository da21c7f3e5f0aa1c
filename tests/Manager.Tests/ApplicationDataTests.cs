/*
 * Checks that ApplicationData keeps objects on disk. xUnit makes a new class instance per test, so
 * each test gets its own temporary folder and business key, and Dispose deletes them. Most tests
 * open a second ApplicationData on the same folder to prove the data is read back from the file
 * rather than from memory. Some damage the business's ".manager" file and expect
 * FileCorruptedException. SerializationTests round-trip each registered model type.
 */
namespace Manager.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Manager.Model;
    using Manager.Persistence;
    using Xunit;

    public class ApplicationDataTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so tests never share files; Dispose deletes it
        /// recursively.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "manager-tests-" + Guid.NewGuid());

        readonly Guid business = Guid.NewGuid();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ObjectsSurviveReopeningTheDataFolder()
        {
            var customer = new Customer { Key = Guid.NewGuid(), Name = "Acme" };
            var invoice = new SalesInvoice
            {
                Key = Guid.NewGuid(),
                To = customer.Key,
                IssueDate = new DateTime(2026, 3, 1),
                Lines = new[] { new TransactionLine { Description = "Consulting", Amount = 150.25m, Qty = 2 } }
            };
            var lockDate = new LockDate { Key = Serialization.LockDate, Date = new DateTime(2025, 12, 31) };

            var objects = new ApplicationData(folder);
            // The business itself is stored under Guid.Empty, which is where GetBusinessName finds
            // its name on reopening.
            objects.Put(Guid.Empty, new Business { Key = business, Name = "Shop" });
            objects.Put(business, customer);
            objects.Put(business, invoice);
            objects.Put(business, lockDate);

            var reopened = new ApplicationData(folder);
            Assert.Equal("Shop", reopened.GetBusinessName(business));
            var stored = reopened.Get(business);
            Assert.Equal("Acme", stored.OfType<Customer>().Single(x => x.Key == customer.Key).Name);
            var line = stored.OfType<SalesInvoice>().Single(x => x.Key == invoice.Key).Lines.Single();
            // The tuple comparison checks description, amount and quantity of the reopened line in
            // one assertion.
            Assert.Equal(("Consulting", 150.25m, 2), (line.Description, line.Amount, line.Qty));
            Assert.Equal(new DateTime(2025, 12, 31), stored.OfType<LockDate>().Single(x => x.Key == Serialization.LockDate).Date);
        }

        [Fact]
        public void RemoveRemovesForGood()
        {
            var objects = new ApplicationData(folder);
            var kept = objects.Put(business, new Customer { Key = Guid.NewGuid(), Name = "Kept" });
            var removed = objects.Put(business, new Customer { Key = Guid.NewGuid(), Name = "Removed" });
            objects.Remove(business, removed);

            // Put returns the stored key, and removal must hold both in this instance and after
            // reopening the folder.
            Assert.Equal(new[] { kept }, objects.Get(business).Select(x => x.Key));
            Assert.Equal(new[] { kept }, new ApplicationData(folder).Get(business).Select(x => x.Key));
        }

        [Fact]
        public void CorruptFileRaisesFileCorruptedAndKeepsTheRestReadable()
        {
            var objects = new ApplicationData(folder);
            var good = objects.Put(business, new Customer { Key = Guid.NewGuid(), Name = "Good" });
            var bad = objects.Put(business, new Customer { Key = Guid.NewGuid(), Name = "Damaged" });
            var path = Path.Combine(folder, business + ".manager");
            var bytes = File.ReadAllBytes(path);
            // Flipping the next-to-last byte damages the last record written, the "Damaged"
            // customer, as the assertions below confirm.
            bytes[bytes.Length - 2] ^= 0xFF;
            File.WriteAllBytes(path, bytes);

            // Reading the whole business fails as soon as one record is damaged.
            Assert.Throws<FileCorruptedException>(() => new ApplicationData(folder).Get(business));

            // Reading key by key shows that the damage stays confined to one record: the earlier
            // customer still loads.
            using (var file = new PersistentDictionary(path))
            {
                Assert.NotNull(file.Get(good));
                Assert.Throws<FileCorruptedException>(() => file.Get(bad));
            }
        }

        [Fact]
        public void TruncatedFileRaisesFileCorrupted()
        {
            var objects = new ApplicationData(folder);
            objects.Put(business, new Customer { Key = Guid.NewGuid(), Name = "Cut short" });
            var path = Path.Combine(folder, business + ".manager");
            var bytes = File.ReadAllBytes(path);
            // Dropping the last 3 bytes cuts the only record short.
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 3).ToArray());

            Assert.Throws<FileCorruptedException>(() => new ApplicationData(folder).Get(business));
        }
    }

    public class SerializationTests
    {
        [Fact]
        public void EveryRegisteredTypeSerializes()
        {
            foreach (var type in Serialization.GetTypes())
            {
                // Serialize returns the type key and the bytes, and both go back to Deserialize.
                // Each registered type needs a parameterless constructor for Activator.
                var serialized = Serialization.Serialize(Activator.CreateInstance(type));
                Assert.IsType(type, Serialization.Deserialize(serialized.Item1, serialized.Item2));
            }
        }

        [Fact]
        public void UnknownTypeRaisesSerializationException()
        {
            // A new random Guid matches no registered type, so the empty payload is never read.
            Assert.Throws<SerializationException>(() => Serialization.Deserialize(Guid.NewGuid(), new byte[0]));
        }
    }
}
