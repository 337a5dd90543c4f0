using Avalonia.Headless.XUnit;
using Avalonia.Controls;
using System.Linq;
using Xunit;
namespace CloudDrive.Tests
{
    public class OptionsDebugTmp
    {
        [AvaloniaFact]
        public void Dbg()
        {
            var w = new TALRORO.DriveMapping.Options.OptionWindow(0);
            w.Show();
            var sp = w.FindControl<StackPanel>("spHeader");
            var c = w.FindControl<Border>("Container");
            var res = "";
            foreach (var t in new[]{7,8,9,8})
            {
                var b = sp.Children.OfType<TALRORO.DriveMapping.Control.ControlTabHeaderButton>().First(x => (string)x.Tag == t.ToString());
                b.IsSelected = true;
                res += t + ":" + c.Child?.GetType().Name + " ";
            }
            Assert.Fail(res);
        }
    }
}
