using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PartnerTool.LxfmlSupport;
using SolsaRio;
using Xunit;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>The .io's model.lxfml of a file that places a submodel twice and was never opened in instruction mode.</summary>
        [Fact]
        public void SaveAsIo_WritesTheLxfmlOfASubmodelPlacedTwiceWithNoInstructionData()
        {
            var file = Open("house.ldr",
                "0 FILE house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 wall.ldr",
                "1 4 0 -24 0 1 0 0 0 1 0 0 0 1 wall.ldr",
                "0 NOFILE",
                "0 FILE wall.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "0 NOFILE");

            var document = _container.Resolve<LDrawConverter_V70>().ConvertLDrawToLXFML(file, file.ActiveModel.ModelName);

            Assert.Equal(2, document.SelectNodes("//Brick[@designID='90001']").Count);
        }

        /// <summary>The v9.0 LXFML of a file that places a submodel twice gives each placed brick one instruction step.</summary>
        [Fact]
        public void ExportLxfmlV9_GivesEachBrickOfASubmodelPlacedTwiceOneInstructionStep()
        {
            var document = WallPlacedTwiceAsLxfmlV9();

            var ins = document.SelectNodes("//BuildingInstructions//In").Cast<System.Xml.XmlElement>().Select(e => e.GetAttribute("brickRef")).ToList();
            Assert.Equal(2, ins.Distinct().Count());
            Assert.Equal(2, ins.Count);
        }

        /// <summary>An LXFML whose building instructions hold sub-builds, with no outliner groups, opens with their bricks in the model.</summary>
        [Fact]
        public void OpenLxfmlV9_KeepsTheBricksOfItsSubBuildsWhenItHasNoOutlinerGroups()
        {
            var document = WallPlacedTwiceAsLxfmlV9();
            document.DocumentElement.RemoveChild(document.DocumentElement["Configurations"]);
            var lxfml = Path.Combine(_work, "house.lxfml");
            document.Save(lxfml);

            var file = _container.Resolve<LxfmlConverter>().Convert(lxfml);

            Assert.Equal(2, file.ActiveModel.SubLDrawPartsList.Count);
        }

        private System.Xml.XmlDocument WallPlacedTwiceAsLxfmlV9()
        {
            var file = Open("house.ldr",
                "0 FILE house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 wall.ldr",
                "0 STEP",
                "1 4 0 -24 0 1 0 0 0 1 0 0 0 1 wall.ldr",
                "0 NOFILE",
                "0 FILE wall.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "0 NOFILE");
            _container.BindInterfacesAndSelfTo<LxfmlMappingService>().AsSingle();
            _container.BindInterfacesAndSelfTo<LDrawPartLxfmlConversionService>().AsSingle();
            _container.BindInterfacesAndSelfTo<LDrawConverter_V90>().AsSingle();
            _container.BindInterfacesAndSelfTo<LxfmlConverter>().AsSingle();
            return _container.Resolve<LDrawConverter_V90>().ConvertLDrawToLXFML(file, file.ActiveModel.ModelName);
        }

        /// <summary>At quit the model library stops its loader thread, and what the quit does next still runs.</summary>
        [Fact]
        public void Quit_StopsTheModelLibrarysLoaderThreadWithoutThrowing()
        {
            var library = _container.Resolve<ModelLibrary>();

            library.terminate();

            var loader = (Thread)typeof(ModelLibrary).GetField("modelLoaderThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(library);
            Assert.True(loader.Join(5000));
        }
    }
}
