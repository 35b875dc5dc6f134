using CircuitManager.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;
namespace CircuitManager.Tests;
public class ScratchPersistence
{
    [Fact]
    public void RoundTrip()
    {
        string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
        string cs = $"XpoProvider=SQLite;Data Source={f};Password=k1";
        using (var layer = XpoDefault.GetDataLayer(cs, AutoCreateOption.DatabaseAndSchema))
        {
            using var uow = new UnitOfWork(layer);
            var c = new Circuito(uow); c.AfterConstruction(); c.Estado = "SP"; c.Numero = 12; c.Ativo = true; c.SupteCircuito = "João da Silva";
            var g = new Congregacao(uow); g.AfterConstruction(); g.Nome = "Central"; g.Circuito = c;
            uow.CommitChanges();
        }
        using (var layer = XpoDefault.GetDataLayer(cs, AutoCreateOption.DatabaseAndSchema))
        {
            using var uow = new UnitOfWork(layer);
            var lista = new XPCollection<Congregacao>(uow, CriteriaOperator.Parse("Circuito.Ativo = True And Nome = ?", "Central"));
            Assert.Single(lista);
            Assert.Equal("SP-012", lista[0].Circuito.Descricao);
            Assert.Single(lista[0].Circuito.Congregacoes);
        }
    }
}
