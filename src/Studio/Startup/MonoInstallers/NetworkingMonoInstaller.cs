/*
 * Binds a WebProxy and NetworkFileService at startup. If a proxy config file exists, its host
 * string is parsed and the result sets the proxy on RequestClient.DefaultClient and builds the
 * WebProxy instance. The WebProxy binding is added only if no WebProxy is bound yet.
 */
using System;
using System.IO;
using System.Net;
using Studio.Application.Services.DataManagement;
using Studio.Application.Utility;
using Studio.NorveVik;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    public class NetworkingMonoInstaller : MonoInstaller
    {
        private WebProxy _webProxyInstance;
        
        [Tooltip("Path to a proxy config file")]
        public DynamicPathBase proxyConfigPath;
        
        public override void InstallBindings()
        {
            // Without the file, SetProxyServerSettings never runs and _webProxyInstance keeps its
            // default null.
            if (File.Exists(proxyConfigPath.Path))
            {
                SetProxyServerSettings(proxyConfigPath.Path);
            }

            Container.BindInterfacesAndSelfTo<WebProxy>()
                .FromInstance(_webProxyInstance)
                .AsSingle()
                .NonLazy()
                .IfNotBound();
            
            
            Container
                .BindInterfacesAndSelfTo<NetworkFileService>()
                .AsSingle()
                .NonLazy();
        }

        /// <summary>
        /// The read happens outside the try, so a failure to read the file is not caught here and
        /// propagates out of InstallBindings.
        /// </summary>
        private void SetProxyServerSettings(string filePath)
        {
            var proxyString = File.ReadAllText(filePath);

            try
            {
                ProxyServerSettingUtility.ParseProxyServerHostString(proxyString, out var ip, out var port);
                RequestClient.DefaultClient.SetProxyFromIPAndPort(ip, port);
                _webProxyInstance = new WebProxy(ip, port);
                
                Debug.Log($"<color=green>Proxy Server Settings Set to {ip}:{port}</color>");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                RequestClient.DefaultClient.Proxy = null;
                _webProxyInstance = null;
            }
        }
    }
}
