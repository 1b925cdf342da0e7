// Stand-in for the Android platform used to run the app off-phone: AndroidX LocalBroadcastManager,
// the app-wide broadcasts by action. A sent intent reaches, through the main queue, each receiver
// registered for its action at the time it was sent.
using System.Collections.Generic;
using Android.Content;
using StandIn;

namespace AndroidX.LocalBroadcastManager.Content
  {
  public class LocalBroadcastManager
    {
    readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> registrations = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
    Context appContext;

    public static LocalBroadcastManager GetInstance (Context context)
      {
      LocalBroadcastManager manager = Phone.Keep<LocalBroadcastManager>("LocalBroadcastManager");
      if (manager.appContext == null)
        manager.appContext = context.ApplicationContext;
      return manager;
      }

    public void RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter)
      {
      registrations.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
      }

    public void UnregisterReceiver (BroadcastReceiver receiver)
      {
      registrations.RemoveAll(r => r.Key == receiver);
      }

    public bool SendBroadcast (Intent intent)
      {
      List<BroadcastReceiver> receivers = new List<BroadcastReceiver>();
      foreach (KeyValuePair<BroadcastReceiver, IntentFilter> registration in registrations)
        if (intent.Action != null && registration.Value.HasAction(intent.Action))
          receivers.Add(registration.Key);
      if (receivers.Count == 0)
        return false;
      foreach (BroadcastReceiver receiver in receivers)
        Phone.Post(() => receiver.OnReceive(appContext, intent));
      return true;
      }
    }
  }
