// Stand-in for the game engine (UnityEngine.Rendering): shader keywords by name. A shader's keyword
// list is not known here, so any named keyword is taken as declared.
namespace UnityEngine.Rendering
{
    public enum ShaderKeywordType
    {
        None = 0,
        BuiltinDefault = 2,
        UserDefined = 16,
    }

    public readonly struct LocalKeyword
    {
        public LocalKeyword(Shader shader, string name)
        {
            this.name = name;
            isValid = shader != null && !string.IsNullOrEmpty(name);
        }

        public string name { get; }

        public bool isValid { get; }

        public bool isOverridable => false;

        public bool isDynamic => false;

        public ShaderKeywordType type => isValid ? ShaderKeywordType.UserDefined : ShaderKeywordType.None;

        public override string ToString()
        {
            return name;
        }
    }

    public readonly struct LocalKeywordSpace
    {
        private readonly Shader _shader;

        internal LocalKeywordSpace(Shader shader)
        {
            _shader = shader;
        }

        public LocalKeyword FindKeyword(string name)
        {
            return new LocalKeyword(_shader, name);
        }
    }
}

namespace UnityEngine.Rendering.LookDev
{
    public interface IDataProvider
    {
    }
}
