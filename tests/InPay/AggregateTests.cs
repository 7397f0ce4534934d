using PaymentGateway;
using Xunit;

namespace Tests.InPay {
	// Level 2 / Level 3 purchase-card aggregates, built and read by the engines behind the licence check.
	public class AggregateTests {
		[Fact]
		public void Level2_aggregate_holds_the_fields_and_special_fields_and_reads_back() {
			Level2Data level2 = new Level2Data(null, new object());
			level2.SetTaxAmount("1.50");
			level2.SetPONumber("PO-77");
			level2.SetShipToZip("27713");
			level2.SetTaxExempt(1);
			level2.AddSpecialField("Region", "NC");
			level2.AddSpecialField("Region", "SC");
			string xml = level2.ToXml();
			Assert.Equal("<Level2Aggregate><TaxExempt>1</TaxExempt><PONumber>PO-77</PONumber><ShipToZip>27713</ShipToZip>"
				+ "<TaxAmount>1.50</TaxAmount><SpecialFields><Region>SC</Region></SpecialFields></Level2Aggregate>", xml);

			Level2Data parsed = new Level2Data(null, new object());
			parsed.ParseXml(xml);
			Assert.Equal("PO-77", parsed.GetPONumber());
			Assert.Equal("1.50", parsed.GetTaxAmount());
			Assert.Equal(1, parsed.GetTaxExempt());
			Assert.Equal("SC", parsed.FindSpecialFieldValue("region"));
		}

		[Fact]
		public void Level2_rejects_a_tax_status_outside_its_range() {
			EngineException error = Assert.Throws<EngineException>(() => new Level2Data(null, new object()).SetTaxExempt(3));
			Assert.Equal(503, error.GetCode());
		}

		[Fact]
		public void Level3_aggregate_lists_each_line_item_and_reads_back() {
			Level3Payload level3 = new Level3Payload(null, new object());
			CustomerRecord item = new CustomerRecord();
			item.hp("Widget");
			item.SetCount(3);
			item.SetFlag(true);
			item.Gh("2.00");
			item.Gd("6.00");
			level3.GetItems().Add(item);
			string xml = level3.BuildXml();
			Assert.Equal("<Level3Aggregate><LineItem><Name>Widget</Name><Quantity>3</Quantity><Taxable>True</Taxable>"
				+ "<Total>6.00</Total><UnitCost>2.00</UnitCost></LineItem></Level3Aggregate>", xml);

			Level3Payload parsed = new Level3Payload(null, new object());
			parsed.ParseXml(xml + "");
			Assert.Equal(1, parsed.ItemCount());
			Assert.Equal("Widget", parsed.GetItemName(0));
			Assert.Equal(3, parsed.GetQuantity(0));
			Assert.True(parsed.IsTaxable(0));
			Assert.Equal("6.00", parsed.GetTotal(0));
		}

		[Fact]
		public void Level3_per_item_special_fields_are_picked_by_item_index() {
			Level3Payload level3 = new Level3Payload(null, new object());
			level3.GetItems().Add(new CustomerRecord());
			level3.SetLineItem("0:Color", "red");
			level3.SetLineItem("Batch", "B7");
			level3.BuildXml();
			CsvBuilder names = new CsvBuilder(), values = new CsvBuilder();
			level3.CollectSpecialFields(0, names, values);
			Assert.Equal(1, names.Count());
			Assert.Equal("Color", names.Get(0));
			Assert.Equal("red", values.Get(0));
			level3.CollectSpecialFields(-1, names, values);
			Assert.Equal("Batch", names.Get(0));
			Assert.Equal(593, Assert.Throws<EngineException>(() => level3.SetLineItem("4:Size", "L")).GetCode());
		}
	}
}
