// The start's stand-in for the build-mode toolbar's sign-in control (the scene file is not shipped).
using UnityEngine;

namespace Studio.Start
{
    /// <summary>
    /// The toolbar's sign-in control: its sign-in and sign-out buttons, the signed-out and
    /// signed-in parts it switches between (the user's name and avatar), and its script.
    /// </summary>
    public static class BuildModeSignIn
    {
        public static void Build(GameObject toolbar)
        {
            var root = Prefabs.Child(toolbar, "LogIntoPriviNex");
            root.AddComponent<UIWidget>();
            var signedOut = Prefabs.Child(root, "LogIntoPriviNex");
            var signedIn = Prefabs.Child(root, "UserName");
            var script = root.AddComponent<Toolbar_LogIntoPriviNex>();
            script.logIntoPriviNexTr = signedOut.transform;
            script.userNameTr = signedIn.transform;
            script.m_Button_SignIn = Button(signedOut, "SignIn");
            script.m_Button_SignOut = Button(signedIn, "SignOut");
            SceneBuilder.Set(script, "_usernameLabel", Prefabs.Child(signedIn, "Label").AddComponent<UILabel>());
            SceneBuilder.Set(script, "_avatarTexture", Prefabs.Child(signedIn, "Avatar").AddComponent<UITexture>());
        }

        private static SBButton Button(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<UISprite>();
            button.AddComponent<BoxCollider>();
            return button.AddComponent<SBButton>();
        }
    }
}
