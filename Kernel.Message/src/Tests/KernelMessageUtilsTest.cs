/*
 * Builds a three-row Items table under a Composite and reads, tests and writes its cells through
 * dotted path strings with index, query, count and negation steps.
 */
using System;
using NUnit.Framework;

namespace Kernel.Message.Tests
{
	/// <summary>
	/// Path access to a message: rows by index and by query, counts, negation, and missing paths.
	/// </summary>
	[TestFixture]
	public class KernelMessageUtilsTest
	{
		private static Composite CreateMessage()
		{
			Table items = new Table("Items");
			ColumnSet columns = new ColumnSet();
			columns.Add("Code", typeof(string));
			columns.Add("Kind", typeof(string));
			columns.Add("Active", typeof(bool));
			items.Columns = columns;
			// The first row leaves Kind empty, ahead of the rows the queries match.
			object[,] rows = { { "A", null, true }, { "B", "x", false }, { "C", "y", true } };
			for(int i=0; i<rows.GetLength(0); i++)
			{
				DataLine row = items.NewDataLine();
				row["Code"] = rows[i, 0];
				row["Kind"] = rows[i, 1];
				row["Active"] = rows[i, 2];
				items.Add(row);
			}
			Composite message = new Composite("Root");
			message.Add("Items", items);
			return message;
		}

		[Test]
		public void GetSetAndExistByPath()
		{
			Composite message = CreateMessage();

			// Indexes are zero-based, so [1] is the second row, B. [Kind=x] picks the row whose
			// Kind equals x, which is also B.
			Assert.AreEqual("B", KernelMessageUtils.GetValue(message, "Items.[1].Code"));
			Assert.AreEqual("B", KernelMessageUtils.GetValue(message, "Items.[Kind=x].Code"));
			// The & joins two conditions, and only row C meets both.
			Assert.AreEqual(true, KernelMessageUtils.GetValue(message, "Items.[Code=C&Kind=y].Active"));
			Assert.AreEqual(3, KernelMessageUtils.GetValue(message, "Items.@Count"));
			// The ! negates the cell: row B holds false, so the path yields true.
			Assert.AreEqual(true, KernelMessageUtils.GetValue(message, "Items.[Kind=x].!Active"));

			Assert.IsTrue(KernelMessageUtils.PathExist(message, "Items.[Code=C&Kind=y]"));
			// A query with no match makes PathExist return false, while GetValue on such a path
			// throws PathNotFoundException.
			Assert.IsFalse(KernelMessageUtils.PathExist(message, "Items.[Kind=z]"));
			Assert.Throws<PathNotFoundException>(delegate { KernelMessageUtils.GetValue(message, "Items.[Kind=z].Code"); });

			// Rewrites Code on row C, the one with Kind y, and reads the change back through index
			// 2.
			KernelMessageUtils.SetValue(message, "Items.[Kind=y].Code", "D");
			Assert.AreEqual("D", KernelMessageUtils.GetValue(message, "Items.[2].Code"));
		}

		[Test]
		public void GetSysTypeNameGivesFrameworkTypes()
		{
			Assert.AreEqual(typeof(bool), Type.GetType(KernelMessageUtils.GetSysTypeName("bool")));
		}
	}
}
