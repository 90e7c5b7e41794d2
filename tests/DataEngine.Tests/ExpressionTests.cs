/*
 * Tests expression parsing and evaluation. Parsing splits calls into method name, arguments and
 * qualifier, and built nodes print text that parses back. Operators and built-in functions are
 * evaluated against a record, along with members of field values, custom code reached through an
 * expression context, and lookups into another record set. Evaluate parses the text, compiles it
 * with Eval.Compile and runs it on an Eval.Context. That context holds a record (Order unless one
 * is given), an optional IExpressionContext and an optional lookup store.
 */
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using Xunit;
using Record = GrapeCity.Enterprise.Data.Expressions.Evaluation.Record;

namespace DataEngine.Tests
{
	public class ExpressionTests
	{
		/// <summary>
		/// By position, this gives Price 2.5, Qty 4, Name "Widget" and ProductId 2.
		/// </summary>
		private static readonly Record Order = new Record(0, new[] { "Price", "Qty", "Name", "ProductId" }, 2.5, 4, "Widget", 2);

		private static Variant Evaluate(string text, Record record = null, IExpressionContext app = null, Eval.ILookupStore<ExpressionInfo> lookup = null) =>
			Eval.Compile(ExpressionInfo.Parse(text))(new Eval.Context(record ?? Order, null, app, lookup));

		[Fact]
		public void ParsesCallsIntoTheirParts()
		{
			var sum = Assert.IsType<FunctionExpressionInfo>(ExpressionInfo.Parse("=Sum(Fields!Amount.Value, \"Group1\")"));
			Assert.Equal("Sum", sum.MethodName);
			Assert.Equal(new[] { "Fields!Amount.Value", "\"Group1\"" }, System.Array.ConvertAll(sum.Arguments, a => a.Expression));
			Assert.Equal("Math", Assert.IsType<IdentifierExpressionInfo>(((FunctionExpressionInfo)ExpressionInfo.Parse("=Math.Round(1.5)")).Qualifier).Name);

			// Text without a leading "=" parses as a constant string, even when it looks like a
			// call.
			var constant = Assert.IsType<ConstantExpressionInfo>(ExpressionInfo.Parse("Sum(x)"));
			Assert.Equal("Sum(x)", constant.Value);
			// Parsed trees compare by structure, so spacing does not matter, but parentheses do.
			Assert.Equal(ExpressionInfo.Parse("=1 + Fields!A.Value * 2"), ExpressionInfo.Parse("=1+Fields!A.Value*2"));
			Assert.NotEqual(ExpressionInfo.Parse("=(1 + 2) * 3"), ExpressionInfo.Parse("=1 + 2 * 3"));
			// An unclosed call and an unclosed string both throw ArgumentException.
			Assert.Throws<System.ArgumentException>(() => ExpressionInfo.Parse("=Sum(Fields!Amount.Value"));
			Assert.Throws<System.ArgumentException>(() => ExpressionInfo.Parse("=\"open"));
		}

		[Fact]
		public void BuiltNodesPrintTextThatParsesBack()
		{
			var built = new FunctionExpressionInfo("", ExpressionResultType.Unknown, null, "GetCellRunningValue",
				new ConstantExpressionInfo("", 5, ExpressionResultType.Number, true), ExpressionInfo.Parse("=-1"), ExpressionInfo.Parse("=\"a\"\"b\""));
			// The printed text carries no leading "=" and doubles the embedded quote.
			Assert.Equal("GetCellRunningValue(5, -1, \"a\"\"b\")", built.Expression);
			Assert.Equal(built, ExpressionInfo.Parse("=" + built.Expression));
		}

		[Fact]
		public void EvaluatesOperatorsAndFunctionsAgainstARecord()
		{
			Assert.Equal(10.0, (double)Evaluate("=Fields!Price.Value * Fields!Qty.Value"));
			// Unary minus applies after ^, giving -(2 ^ 2) = -4.
			Assert.Equal(-4.0, (double)Evaluate("=-2 ^ 2"));
			Assert.Equal(7, (int)Evaluate("=1 + 2 * 3"));
			Assert.True((bool)Evaluate("=Fields!Qty.Value > 3 And Not Fields!Name.Value = \"x\""));
			Assert.Equal("Item Widget", (string)Evaluate("=\"Item \" & Fields!Name.Value"));
			Assert.Equal("many", (string)Evaluate("=IIf(Fields!Qty.Value > 3, \"many\", \"few\")"));
			Assert.Equal(6, (int)Evaluate("=Len(Fields!Name.Value)"));
			// Mid counts from 1, so three characters from position 2 of "Widget" give "idg".
			Assert.Equal("idg", (string)Evaluate("=Mid(Fields!Name.Value, 2, 3)"));
			Assert.Equal("Wi", (string)Evaluate("=Left(Fields!Name.Value, 2)"));
			Assert.Equal(2.57, (double)Evaluate("=Math.Round(2.567, 2)"));
			Assert.Equal(12, (int)Evaluate("=CInt(\"12\")"));
			Assert.Equal("a\r\nb", (string)Evaluate("=\"a\" & vbCrLf & \"b\""));
			// An unknown field evaluates to null instead of throwing.
			Assert.True(Evaluate("=Fields!Missing.Value").IsNull);
			Assert.True((bool)Evaluate("=Fields!Missing.Value Is Nothing"));
		}

		[Fact]
		public void CallsVbFunctionsInTheirShortFormsWithTheVbConstants()
		{
			// InStr is 1-based, so "c" sits at 3. InStrRev finds the last "a" in "abcabc" at 4.
			Assert.Equal(3, (int)Evaluate("=InStr(\"abcd\", \"c\")"));
			Assert.Equal(4, (int)Evaluate("=InStrRev(\"abcabc\", \"a\")"));
			Assert.Equal(5, (int)Evaluate("=DatePart(\"m\", DateSerial(2024, 5, 6))"));
			Assert.Equal("Hello World", (string)Evaluate("=StrConv(\"hello world\", vbProperCase)"));
			// vbTextCompare ignores case, so "a" and "A" compare as equal (0).
			Assert.Equal(0, (int)Evaluate("=StrComp(\"a\", \"A\", vbTextCompare)"));
		}

		[Fact]
		public void ReadsMembersOfAFieldsValue()
		{
			var customer = new Record(0, new[] { "Customer", "Price" }, "Ada", 1.5);
			Assert.Equal("ADA", (string)Evaluate("=Fields!Customer.Value.ToUpper()", customer));
			// Unlike InStr, the .NET member IndexOf is 0-based and case-sensitive, so in "Ada" it
			// skips "A" and finds "a" at 2.
			Assert.Equal(2, (int)Evaluate("=Fields!Customer.Value.IndexOf(\"a\")", customer));
			Assert.Equal(3, (int)Evaluate("=Fields!Customer.Value.Length", customer));
			Assert.Equal("1.50", (string)Evaluate("=Fields!Price.Value.ToString(\"0.00\")", customer));
		}

		public sealed class ReportCode
		{
			public int Twice(int value) => value * 2;
		}

		private sealed class CodeContext : IExpressionContext
		{
			/// <summary>
			/// Wraps a ReportCode instance so that calls on Code in an expression reach its public
			/// methods.
			/// </summary>
			private readonly CustomCodeProxy _code = new CustomCodeProxy(new ProxyObject(new ReportCode(), null), new KeyValuePair<string, object>[0], new ProxyObject(new object(), null));

			/// <summary>
			/// Only the name Code resolves; every other name gives null, and Invoke returns null
			/// for any call.
			/// </summary>
			public object GetValue(string name) => name == "Code" ? _code : null;

			public object Invoke(string name, object[] args) => null;

			public CultureInfo Culture => CultureInfo.InvariantCulture;
		}

		[Fact]
		public void CallsCustomCodeThroughTheExpressionContext()
		{
			Assert.Equal(42, (int)Evaluate("=Code.Twice(21)", app: new CodeContext()));
		}

		[Fact]
		public void LooksUpRecordsOfAnotherDataSet()
		{
			string[] names = { "Id", "Name" };
			var products = new RecordSet(new[] { new Record(0, names, 1, "Bolt"), new Record(1, names, 2, "Nut"), new Record(2, names, 2, "Washer") });
			// The store resolves only the name Products and gives null for any other data set.
			var store = new LookupStore<ExpressionInfo>(name => name == "Products" ? products : null);

			// ProductId 2 matches Id in two records, and Lookup gives the first, "Nut". The value
			// 7 matches none and gives null, while LookupSet gives every match in record order.
			Assert.Equal("Nut", (string)Evaluate("=Lookup(Fields!ProductId.Value, Fields!Id.Value, Fields!Name.Value, \"Products\")", lookup: store));
			Assert.True(Evaluate("=Lookup(7, Fields!Id.Value, Fields!Name.Value, \"Products\")", lookup: store).IsNull);
			Assert.Equal(new object[] { "Nut", "Washer" }, Evaluate("=LookupSet(Fields!ProductId.Value, Fields!Id.Value, Fields!Name.Value, \"Products\")", lookup: store).ToObject());
		}
	}
}
