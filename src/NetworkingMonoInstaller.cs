/*
 * Reads a proxy host and port from an optional file and applies them to the default request
 * client. It then binds the matching WebProxy and a NetworkRepository.
 */
using Script.Patcher;
using Script.Supports.Utils;
using Script.Supports.Web;
using Studio.NorveVik;
using Studio.Common.Path;
using System;
using System.IO;
using System.Net;
using UnityEngine;
using Zenject;

public class NetworkingMonoInstaller : MonoInstaller
{
    [Tooltip("Path to a proxy config file")]
    public DynamicPathBase proxyConfigPath;

    /// <summary>
    /// Stays null when there is no file or parsing fails.
    /// </summary>
    private WebProxy _webProxyInstance;

    public override void InstallBindings()
    {
        if (File.Exists(proxyConfigPath.Path))
            SetProxyServerSettings(proxyConfigPath.Path);

        // IfNotBound keeps any WebProxy binding made earlier.
        Container.BindInterfacesAndSelfTo<WebProxy>().FromInstance(_webProxyInstance).AsSingle().NonLazy()
            .IfNotBound();

        Container.BindInterfacesAndSelfTo<NetworkRepository>().AsSingle().NonLazy();
    }

    /// <summary>
    /// On a parse error the exception is logged and both the client proxy and the stored WebProxy
    /// are cleared, so no half-set proxy remains.
    /// </summary>
    private void SetProxyServerSettings(string filePath)
    {
        string content = File.ReadAllText(filePath);

        try
        {
            ProxyServerSettingUtility.ParseProxyServerHostString(content, out string Host, out int Port);
            RequestClient.DefaultClient.SetProxyFromIPAndPort(Host, Port);
            _webProxyInstance = new WebProxy(Host, Port);
            Debug.Log($"<color=green>Proxy Server Settings Set to {Host}:{Port}</color>");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            RequestClient.DefaultClient.Proxy = null;
            _webProxyInstance = null;
        }
    }
}
