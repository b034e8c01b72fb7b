/*
 * Declares a generic callback that reports a changed key and its value.
 */
using licenseM = SOLNOTEC.License.TSW750NSD.Module.HostedModule;
using Crestron.SimplSharp;
using System.Reflection;

namespace SOLNOTEC.Extensions.Helper
{
    public delegate void AttributeChanged<T>(string key, T value);
}
