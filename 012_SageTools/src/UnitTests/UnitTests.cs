/*
 * Sets up an emulated registry whose Shared and Application Data Directory values both point at
 * one temporary folder, which holds AccActivation.xml and ProductManifest.xml. The test builds a
 * report from what DataCollectionService reads there and sends it with HttpSendService to a local
 * HttpListener. It then checks the method and body that were received.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Win32;
using NUnit.Framework;

namespace Sage.Tools.UnitTests
{
  public class UnitTests
  {
    [Test] public void CollectsAndSendsTheReport()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), wininst = Path.Combine(dir, "Accounting", "WinInst");
      Directory.CreateDirectory(wininst);
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
      RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Timberline\General");
      key.SetValue("Shared Directory", dir);
      key.SetValue("Application Data Directory", dir);
      File.WriteAllText(Path.Combine(wininst, "AccActivation.xml"), "<Configuration><RegistrationName>Acme</RegistrationName><ClientNumber>42</ClientNumber></Configuration>");
      File.WriteAllText(Path.Combine(dir, "ProductManifest.xml"), "<ProductManifest><Suites><Suite Name=\"S\" /></Suites></ProductManifest>");

      var dcs = new DataCollectionService();
      // Binding a listener to port 0 gets a free port from the system, and the port is released at
      // once for HttpListener to use.
      var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
      free.Start();
      string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
      free.Stop();
      var listener = new HttpListener();
      listener.Prefixes.Add(url);
      listener.Start();
      var svc = new HttpSendService { URL = url, Message = dcs.RegistrationName + dcs.RegistrationNumber + dcs.ProductManifest };
      // Send runs on another task because GetContext blocks this thread until the request arrives.
      Task send = Task.Run(() => svc.Send());
      HttpListenerContext context = listener.GetContext();
      string body = new StreamReader(context.Request.InputStream).ReadToEnd();
      // Closing the response lets the sending side finish before it is awaited.
      context.Response.Close();
      send.Wait();
      listener.Stop();
      // The body is the name, the number and the manifest's Suites element as XML, with nothing
      // between them.
      Assert.AreEqual("POST Acme42<Suites><Suite Name=\"S\" /></Suites>", context.Request.HttpMethod + " " + body);
    }
  }
}
