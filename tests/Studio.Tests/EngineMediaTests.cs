/*
 * Each test builds engine objects directly and checks the program's result with no scene or
 * container. Private serialized fields are set through reflection, with the holder kept inactive
 * until they are filled. The video test runs without engine frames, so it depends on readiness
 * being reached right after Play.
 */
using System.IO;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Studio.Application.Utility;
using Studio.DataModel.Model;
using Studio.Presentation.Camera;
using Studio.Presentation.VideoPlayback;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;
using Xunit;

namespace Studio.Tests
{
    // Program code on the engine's rendering, image, physics and video parts: the reference image
    // decodes its picture, the query-string parser unescapes, the orientation cube picks the face a
    // viewport ray hits, the line mesh builder uploads line meshes, and the video wrapper gets ready.
    public class EngineMediaTests
    {
        private static void SetField(object target, string name, object value)
        {
            // The field is looked up on the object's runtime type only, as a non-public instance
            // field. If the name is wrong, GetField returns null and the SetValue call then
            // throws.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void ReferenceImageLoadsItsPictureAndTakesItsSize()
        {
            // A 3×2 texture in which only pixel (2,1) is set to opaque red; the PNG bytes of this
            // texture are what the image decodes.
            var source = new Texture2D(3, 2, TextureFormat.RGBA32, false);
            source.SetPixel(2, 1, new Color(1f, 0f, 0f, 1f));
            source.Apply();
            var image = new ReferenceImage { TextureData = source.EncodeToPNG() };

            image.LoadTexture();

            // The local size takes the decoded width and height, with depth 1.
            Assert.Equal(new Vector3(3f, 2f, 1f), image.LocalSize);
            Assert.Equal(new Color(1f, 0f, 0f, 1f), image.Texture.GetPixel(2, 1));
            Assert.Equal(0f, image.Texture.GetPixel(0, 0).a);
        }

        [Fact]
        public void QueryStringValuesAreUnescaped()
        {
            // %2F decodes to / and %3D to =, and + becomes a space; the bare flag with no = sign
            // is expected to give null under the key flag.
            var values = HttpUtility.ParseQueryString("code=a%2Fb%3D&state=hello+world&flag");

            Assert.Equal("a/b=", values["code"]);
            Assert.Equal("hello world", values["state"]);
            Assert.Null(values["flag"]);
        }

        [Theory]
        [InlineData(0f, CubeFace.Back)]
        [InlineData(90f, CubeFace.Right)]
        public void OrientationCubePicksTheFaceTheViewportRayHits(float cubeYaw, CubeFace expected)
        {
            var cameraObject = new GameObject("cube camera");
            var camera = cameraObject.AddComponent<UnityEngine.Camera>();
            // The camera at z -10 looks along +z toward the box at the origin, so the face it sees
            // depends only on the box's yaw.
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);

            var cubeObject = new GameObject("cube");
            cubeObject.transform.rotation = Quaternion.Euler(0f, cubeYaw, 0f);
            var collider = cubeObject.AddComponent<BoxCollider>();
            var renderer = cubeObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material(Shader.Find("Unlit/Color")) };

            var holder = new GameObject("orientation cube");
            // The holder stays inactive while the four private fields are set, so
            // OrientationCube's activation callbacks run with them already filled.
            holder.SetActive(false);
            var cube = holder.AddComponent<OrientationCube>();
            SetField(cube, "_camera", camera);
            SetField(cube, "_cubeCollider", collider);
            SetField(cube, "_cubeTransform", cubeObject.transform);
            SetField(cube, "_cubeRenderer", renderer);
            holder.SetActive(true);

            Assert.True(cube.RaycastAtViewportPoint(new Vector2(0.5f, 0.5f), out var face));
            Assert.Equal(expected, face);
            // The viewport corner near (0.95, 0.95) misses the unit box, so the method returns
            // false.
            Assert.False(cube.RaycastAtViewportPoint(new Vector2(0.95f, 0.95f), out _));
        }

        [Fact]
        public void LineMeshBuilderUploadsItsLinesAndStartsOver()
        {
            var builder = new LineMeshBuilder();
            builder.AddLine(new Vector3(0f, 0f, 0f), new Vector3(1f, 2f, 3f));
            builder.AddLine(new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, 5f));

            builder.UpdateMesh();

            var mesh = builder.Mesh;
            // Two lines give four vertices with indices 0–3, read in pairs. The bounds span the
            // extremes: x from -1 to 1, y up to 2, z up to 5.
            Assert.Equal(4, mesh.vertexCount);
            Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));
            Assert.Equal(new[] { 0, 1, 2, 3 }, mesh.GetIndices(0));
            Assert.Equal(IndexFormat.UInt32, mesh.indexFormat);
            Assert.Equal(new Vector3(-1f, 0f, 0f), mesh.bounds.min);
            Assert.Equal(new Vector3(1f, 2f, 5f), mesh.bounds.max);
            // After the upload the builder's own vertex count returns to zero, so a second
            // UpdateMesh uploads an empty mesh.
            Assert.Equal(0, builder.VertexCount);

            builder.UpdateMesh();

            Assert.Equal(0, builder.Mesh.vertexCount);
        }

        [Fact]
        public void VideoFromAClipBecomesReadyOnceItPlays()
        {
            var clip = new VideoClip { name = "banner", frameCount = 60 };
            var factory = new VideoOnRenderTextureFactory();
            // PlayOnAwake is off, so playback starts only with the explicit Play call.
            var video = factory.CreateFromClip(clip, new VideoPlaybackSettings { Width = 64, Height = 32, PlayOnAwake = false });

            video.Play();
            var ready = video.WaitUntilReady();

            // Readiness is checked straight after Play with no frame run in between, so the task
            // must already be complete.
            Assert.Equal(UniTaskStatus.Succeeded, ready.Status);
            Assert.Equal(64, video.Output.width);
            Assert.Equal(32, video.Output.height);
            video.Dispose();
        }
    }
}
