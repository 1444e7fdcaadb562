using System.Linq;
using ET9300Utilities.ET9300Project.ESI;
using Xunit;

namespace ET9300Utilities.Tests.ProjectTests
{
    public class EsiSchemaTests
    {
        [Fact]
        public void Cia402SampleModulesHoldTheirIdentsAndPdos()
        {
            EtherCATInfoDescriptionsModule[] modules = EtherCATInfoDescriptionsModule.CreateModulesForCia402Sample();

            Assert.Equal(new[] { "#x00119800", "#x00219800", "#x00319800" }, modules.Select(x => x.Type.ModuleIdent).ToArray());
            EtherCATInfoDescriptionsModule csp = modules[1];
            Assert.Equal("CSP axis (cyclic synchronous position)", csp.Name.Single().Value);
            Assert.Equal("#x1601", csp.RxPdo.Single().Any.First(x => x.Name == "Index").InnerText);
            Assert.Equal(2, csp.RxPdo.Single().Sm);
            Assert.Equal(new[] { "#x6041", "#x6064" }, csp.TxPdo.Single().Any.Where(x => x.Name == "Entry").Select(x => x["Index"].InnerText).ToArray());
            Assert.Equal("402", csp.Profile.ProfileNo);
        }
    }
}
