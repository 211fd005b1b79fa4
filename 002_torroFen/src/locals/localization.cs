/*
 * Exposes single static AppResources and SettResources instances through the app and sett
 * properties, so every localization object returns the same two resource objects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace torroFen.locals
{
  public class localization
  {
    static AppResources localizedresources = new AppResources();
    static SettResources localizedresources2 = new SettResources();
    
    public localization()
    {
    }

    public AppResources app { get { return localizedresources; } }
    public SettResources sett { get { return localizedresources2; } }
  }
}
