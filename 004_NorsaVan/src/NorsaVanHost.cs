/*
 * Windows service wrapper: OnStart builds or rebuilds the WCF host around the NorsaVan singleton
 * and starts the service, OnStop stops and releases both, and system shutdown or a preshutdown
 * notification calls Shutdown, so the LCD shows the shutdown message.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Description;
using WDSoftwareServicesLib;

namespace NorsaVan
{
  public class NorsaVanHost : ServiceBase
  {
    protected ServiceHost host;
    protected NorsaVan service;

    public NorsaVanHost()
    {
      InitializeComponent();
      RegisterPreshutdown();
    }

    protected override void OnStart(string[] args)
    {
      // Stopping and closing any earlier instances first means a second OnStart starts from a
      // fresh host.
      if (service != null) service.Stop();
      if (host != null) host.Close();

      service = NorsaVan.GetInstance();
      host = new ServiceHost(service);
      host.Open();

      if (service != null) service.Start();
    }

    protected override void OnStop()
    {
      if (service != null)
      {
        service.Stop();
        service = null;
      }
      if (host != null)
      {
        host.Close();
        host = null;
      }
    }

    protected override void OnShutdown()
    {
      if (service != null)
      {
        service.Shutdown();
      }
    }

    private void InitializeComponent()
    {
      this.ServiceName = "NorsaVan";
    }

    /// <summary>
    /// Uses reflection to OR bit 0x100 into ServiceBase's private acceptedCommands field;
    /// OnCustomCommand below handles the matching control code 0x0F.
    /// </summary>
    protected void RegisterPreshutdown()
    {
      Type type = typeof(ServiceBase);
      System.Reflection.FieldInfo field = type.GetField("acceptedCommands", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
      int accepted = (int)field.GetValue(this);
      field.SetValue(this, accepted | 0x100);
    }

    protected override void OnCustomCommand(int command)
    {
      if (command == 0x0F)
      {
        WDSoftwareServicesLib.Log.Info("Preshutdown notification received");
        if (service != null) service.Shutdown();
      }
    } 

  }
} 
