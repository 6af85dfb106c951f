using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Quabeno.Tests
{
    /// <summary>Pages whose markup the test run cannot compile (Mono compiles .aspx files only in a hosted application).</summary>
    public static class FarmPage
    {
        /// <summary>The page as its markup declares it: a control with the ID of each of its class's control fields, in a server form.</summary>
        public static T Create<T>() where T : Page, new()
        {
            var page = new T();
            var form = new HtmlForm { ID = "form" };
            page.Controls.Add(new HtmlHead());
            page.Controls.Add(form);
            for (var type = typeof(T); type != typeof(Page); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => typeof(Control).IsAssignableFrom(f.FieldType)))
                {
                    var control = (Control)Activator.CreateInstance(field.FieldType);
                    control.ID = field.Name;
                    form.Controls.Add(control);
                    field.SetValue(page, control);
                }
            }
            return page;
        }

        /// <summary>The page's control field.</summary>
        public static T Control<T>(this Page page, string id) where T : Control
        {
            return (T)page.FindControl("form").FindControl(id);
        }

        /// <summary>Calls the page's event handler (as its button or the page's life cycle does).</summary>
        public static void Raise(this Page page, string handler)
        {
            page.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { page, EventArgs.Empty });
        }
    }
}
