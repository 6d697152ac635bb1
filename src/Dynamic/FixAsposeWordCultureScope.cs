/*
 * Sets the current thread's formatting culture to its UI culture until disposal, then restores the
 * earlier culture, so the scope must be disposed on the same thread that created it.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "Temporary")]
internal sealed class FixAsposeWordCultureScope : IDisposable
{
    private readonly CultureInfo oldCulture;

    public FixAsposeWordCultureScope()
    {
        oldCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
    }

    public void Dispose()
    {
        Thread.CurrentThread.CurrentCulture = oldCulture;
    }
}
