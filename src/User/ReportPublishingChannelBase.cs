/*
 * Base for publishing channel settings; TypeName exposes the concrete class name, and the
 * attribute passes "TypeName" to the polymorphic JSON converter.
 */
using Lordetro.Em2s.Application.Json;

namespace Lordetro.Em2s.Application.Reporting.User;

[JsonConverterWithParameter(typeof(PolymorphicJsonConverter<ReportPublishingChannelBase>), "TypeName")]
public abstract class ReportPublishingChannelBase
{
    #region Constructors

    protected ReportPublishingChannelBase() { }

    #endregion

    #region Properties

    public string TypeName => GetType().Name;

    #endregion
}
