using Xunit;

namespace VPrintServer.Tests
{
    [Collection("printer")]
    public class FiscalJobTests
    {
        private readonly FiscalPrinterFixture _printer;

        public FiscalJobTests(FiscalPrinterFixture printer)
        {
            _printer = printer;
        }

        private bool Execute(string job)
        {
            return new DatecsFiscalOperation(job).Execute();
        }

        [Fact]
        public void CashSaleWithDiscountAddsToDrawerCardSaleDoesNot()
        {
            double cash = _printer.Cash();
            string printed = _printer.Printed(() => Assert.True(Execute("0;10.50;2;111;Хлеб;-1|2;5;1;222;Молоко;0|")));
            Assert.Contains("Хлеб (111)\n2.000 x 10.50 = 20.00 А\nСкидка/надбавка -1.00\nМолоко (222)", printed);
            Assert.Contains("ИТОГ 25.00\nФИСКАЛЬНЫЙ ЧЕК №", printed);
            Assert.Equal(cash + 25, _printer.Cash(), 2);

            printed = _printer.Printed(() => Assert.True(Execute("12;7;1;333;Сыр;0")));
            Assert.Contains("КАРТОЙ 7.00\nИТОГ 7.00", printed);
            Assert.Equal(cash + 25, _printer.Cash(), 2);
        }

        [Fact]
        public void ReturnTakesCashFromDrawer()
        {
            double cash = _printer.Cash();
            string printed = _printer.Printed(() => Assert.True(Execute("4;50~6;5;2;222;Молоко;0")));
            Assert.Contains("ЧЕК ВОЗВРАТА", printed);
            Assert.Contains("ИТОГ 10.00", printed);
            Assert.Equal(cash + 40, _printer.Cash(), 2);
        }

        [Fact]
        public void CashInCashOutAndAllCashOutBeforeZReport()
        {
            double cash = _printer.Cash();
            Assert.True(Execute("4;100~5;30,5"));
            Assert.Equal(cash + 69.5, _printer.Cash(), 2);
            string printed = _printer.Printed(() => Assert.True(Execute("3")));
            Assert.StartsWith("СЛУЖЕБНАЯ ВЫДАЧА " + (cash + 69.5).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\nZ-ОТЧЕТ", printed);
            Assert.Equal(0, _printer.Cash());
        }

        [Fact]
        public void ReportsArePrinted()
        {
            string printed = _printer.Printed(() => Assert.True(Execute("2~7~8;010126;311226")));
            Assert.Contains("X-ОТЧЕТ", printed);
            Assert.Contains("ОТЧЕТ ПО АРТИКУЛАМ", printed);
            Assert.Contains("ОТЧЕТ ФП С 010126 ПО 311226", printed);
        }

        [Fact]
        public void FreeTextIn24CharacterLinesWithoutCutThenCut()
        {
            string printed = _printer.Printed(() => Assert.True(Execute("10;Спасибо за покупку! Ждём вас снова~11")));
            Assert.Equal("АВТООТРЕЗКА ВЫКЛ\nНЕФИСКАЛЬНЫЙ ЧЕК\nСпасибо за покупку! Ждём\n вас снова\n" +
                "КОНЕЦ НЕФИСКАЛЬНОГО ЧЕКА\nАВТООТРЕЗКА ВКЛ\nОТРЕЗКА\n", printed);
        }

        [Fact]
        public void PreviewReceiptIsCancelledOnClose()
        {
            string printed = _printer.Printed(() => Assert.True(Execute("1;10;1;111;Хлеб")));
            Assert.Contains("Хлеб (111)", printed);
            Assert.EndsWith("ЧЕК АННУЛИРОВАН\nОТРЕЗКА\n", printed);
        }

        [Fact]
        public void DiscountLargerThanPriceVoidsReceipt()
        {
            string printed = _printer.Printed(() => Assert.False(Execute("0;10;1;111;Хлеб;-15")));
            Assert.Contains("Ошибка.Скидка больше,   \n чем цена к оплате.\nЧЕК АННУЛИРОВАН", printed);
        }

        [Fact]
        public void MalformedRecordVoidsReceiptAndSwitchesCutBackOn()
        {
            Assert.EndsWith("ЧЕК АННУЛИРОВАН\nОТРЕЗКА\n", _printer.Printed(() => Assert.False(Execute("0;1O;1;111;Хлеб;0"))));
            Assert.Equal("АВТООТРЕЗКА ВЫКЛ\nАВТООТРЕЗКА ВКЛ\n", _printer.Printed(() => Assert.False(Execute("10"))));
        }

        [Theory]
        [InlineData("99")]      // unknown record id
        [InlineData("5;99999")] // the printer refuses to pay out more than the drawer holds
        public void RefusedJobIsFalseAndPrintsNothing(string job)
        {
            Assert.Equal("", _printer.Printed(() => Assert.False(Execute(job))));
        }
    }
}
