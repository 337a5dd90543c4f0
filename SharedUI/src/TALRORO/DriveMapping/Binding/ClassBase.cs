/*
 * Base for the binding classes: a dispose pattern whose base step only records isDisposed, plus
 * reflection helpers that read and write public fields by name and list public property names. The
 * finalizer and Dispose() both route through Dispose(bool), which subclasses override to release
 * their own state; Dispose() also suppresses finalization.
 */
using System;

namespace TALRORO.DriveMapping.Binding
{
    public class ClassBase : IDisposable
    {
        protected bool isDisposed = false;

        ~ClassBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        public bool IsDisposed
        {
            get { return isDisposed; }
            set { isDisposed = value; }
        }
        protected virtual void Dispose(bool disposing)
        {
            isDisposed = true;
        }
        /// <summary>
        /// Despite the name, this looks up a public field. An unknown name leaves fieldInfo null,
        /// and the resulting exception is caught, so null is returned.
        /// </summary>
        public object GetProperty(string propertyname)
        {
            try
            {
                System.Reflection.FieldInfo fieldInfo = this.GetType().GetField(propertyname);
                return fieldInfo.GetValue(this);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Writes a public field by name; an unknown name or a value of the wrong type is silently
        /// ignored.
        /// </summary>
        public void SetProperty(string propertyname, object value)
        {
            try
            {
                System.Reflection.FieldInfo fieldInfo = this.GetType().GetField(propertyname);
                fieldInfo.SetValue(this, value);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Joins the public instance properties declared on the runtime type itself, not inherited
        /// ones: A and B give "A","B" or A,B. With no such properties, Remove(-1, 1) throws and an
        /// empty string is returned.
        /// </summary>
        public string GetProertyNamesString(bool withquotes = true)
        {
            try
            {
                System.Reflection.FieldInfo[] fieldInfos = this.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                System.Reflection.PropertyInfo[] propertyInfos = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
               | System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.InvokeMethod);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (var propertyinfo in propertyInfos)
                {
                    if (withquotes)
                    {
                        sb.Append("\"" + propertyinfo.Name + "\",");
                    }
                    else
                    {
                        sb.Append(propertyinfo.Name + ",");
                    }
                }
                sb.Remove(sb.Length - 1, 1);
                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
