using System.Reflection;
using System.Threading;
using SolsaRio;
using Xunit;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>F4: the .io's model.lxfml of a file that places a submodel twice and was never opened in instruction mode.</summary>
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

        /// <summary>ST12: at quit the model library stops its loader thread, and what the quit does next still runs.</summary>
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
