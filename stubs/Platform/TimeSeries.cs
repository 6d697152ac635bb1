// Stand-in for the host platform's time series, quantities, units and data sample comments (not available here).
using System.Collections;
using System.Collections.Concurrent;
using Lordetro.Em2s.Application.BuildingBlocks.Entities;
using RallavikSystems.Em2s;

namespace RallavikSystems.Em2s
{
    public enum DataSampleQuality { Good, Estimated, Uncertain, Bad }

    public enum DataSampleValidityStatus { Valid, Invalid, AutoCorrected, ManuallyValidated, ManuallyInvalidated, ManuallyModified, ManuallyHidden }

    /// <summary>How a sample value came to be: as measured (Raw) or changed by the platform or a user.</summary>
    public sealed class DataSampleStatus
    {
        public static readonly DataSampleStatus Raw = new(nameof(Raw), DataSampleValidityStatus.Valid);
        public static readonly DataSampleStatus Substitution = new(nameof(Substitution), DataSampleValidityStatus.ManuallyModified);

        private DataSampleStatus(string name, DataSampleValidityStatus validity) => (Name, Validity) = (name, validity);

        public string Name { get; }

        internal DataSampleValidityStatus Validity { get; }

        public override string ToString() => Name;
    }

    /// <summary>The value a sample had under one status.</summary>
    public sealed record DataSampleRecord<T>(DataSampleStatus Status, T Value, bool IsMissing = false);

    /// <summary>The values of a sample by status.</summary>
    public sealed class DataSampleRecords<T> : IEnumerable<DataSampleRecord<T>>
    {
        private readonly Dictionary<DataSampleStatus, DataSampleRecord<T>> records = new();

        public DataSampleRecord<T> this[DataSampleStatus status] => records[status];

        public bool Contains(DataSampleStatus status) => records.ContainsKey(status);

        public void Add(DataSampleRecord<T> record) => records[record.Status] = record;

        public IEnumerator<DataSampleRecord<T>> GetEnumerator() => records.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A time-stamped value (or a missing one) with its status, quality and values by status.</summary>
    public class DataSample<T>
    {
        public DataSample(DateTime time, T value, DataSampleStatus? status = null, DataSampleQuality quality = DataSampleQuality.Good)
        {
            Time = time;
            Value = value;
            Status = status ?? DataSampleStatus.Raw;
            Quality = quality;
        }

        public DateTime Time { get; }

        public T Value { get; init; }

        public bool IsMissing { get; init; }

        public DataSampleStatus Status { get; }

        public DataSampleQuality Quality { get; }

        public DataSampleRecords<T> RecordByStatus { get; init; } = new();

        public static DataSample<T> CreateMissing(DateTime time) => new(time, default!) { IsMissing = true };

        public override string ToString() => IsMissing ? $"{Time:O} missing" : $"{Time:O} {Value} ({Status}, {Quality})";
    }
}

namespace RallavikSystems.Em2s.Core.Common.Extensions
{
    public static class DataSampleExtensions
    {
        /// <summary>Starts a new sample from this one (time, status, quality).</summary>
        public static DataSampleBuilder<T> Create<T>(this DataSample<T> sample) => new(sample);
    }

    public sealed class DataSampleBuilder<T>(DataSample<T> source)
    {
        public DataSample<T> WithValue(T value) => new(source.Time, value, source.Status, source.Quality);
    }
}

namespace RallavikSystems.Em2s.TimeSeries
{
    /// <summary>A unit: a value in it is value * Factor + Offset in the base unit of its quantity.</summary>
    public class Unit : Entity
    {
        public string Symbol { get; set; } = "";

        public double Factor { get; set; } = 1;

        public double Offset { get; set; }
    }

    public class QuantityDisplayConfiguration
    {
        public Unit? DisplayUnit { get; set; }

        public int DecimalPlaces { get; set; } = 2;
    }

    /// <summary>A physical quantity; its series store values in <see cref="Unit"/>.</summary>
    public class Quantity : Entity
    {
        public Unit? Unit { get; set; }

        public QuantityDisplayConfiguration? DisplayConfiguration { get; set; }

        /// <summary>Converts a value stored in <see cref="Unit"/> to <paramref name="targetUnit"/>; no unit leaves it as is.</summary>
        public double? ConvertToAnotherUnit(Unit? targetUnit, double? value)
        {
            if (value is null || targetUnit is null || Unit is null || targetUnit.Id == Unit.Id)
            {
                return value;
            }

            return (value.Value * Unit.Factor + Unit.Offset - targetUnit.Offset) / targetUnit.Factor;
        }
    }

    public record DisplayUnitInformation(Guid Id, string Name, string Symbol);

    public abstract class TimeSeriesQuery
    {
        public bool IncludeRecordByStatus { get; set; }
    }

    /// <summary>Samples from From to To, both included.</summary>
    public class IntervalTimeSeriesQuery(DateTime from, DateTime to) : TimeSeriesQuery
    {
        public DateTime From { get; } = from;

        public DateTime To { get; } = to;
    }

    /// <summary>Up to DataSampleCount samples at or after (AfterTime) or at or before Time, in time order.</summary>
    public class InstantTimeSeriesQuery(DateTime time) : TimeSeriesQuery
    {
        public DateTime Time { get; } = time;

        public bool AfterTime { get; set; }

        public int DataSampleCount { get; set; } = 1;
    }

    /// <summary>A time series holding its samples (and forecast samples) in memory, seeded by the host.</summary>
    public abstract class TimeSeriesBase<T> : Entity
    {
        private readonly SortedList<DateTime, DataSample<T>> samples = new();
        private readonly SortedList<DateTime, DataSample<T>> forecastSamples = new();

        public Quantity? Quantity { get; set; }

        public void AddSamples(params IEnumerable<DataSample<T>> newSamples) => Add(samples, newSamples);

        public void AddForecastSamples(params IEnumerable<DataSample<T>> newSamples) => Add(forecastSamples, newSamples);

        public Task<IReadOnlyList<DataSample<T>>> GetDataSamplesAsync(TimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            IEnumerable<DataSample<T>> result;
            lock (samples)
            {
                result = query switch
                {
                    IntervalTimeSeriesQuery q => samples.Values.Where(s => s.Time >= q.From && s.Time <= q.To).ToList(),
                    InstantTimeSeriesQuery { AfterTime: true } q => samples.Values.Where(s => s.Time >= q.Time).Take(q.DataSampleCount).ToList(),
                    InstantTimeSeriesQuery q => samples.Values.Where(s => s.Time <= q.Time).TakeLast(q.DataSampleCount).ToList(),
                    _ => throw new NotSupportedException(query.GetType().Name)
                };
            }

            if (!query.IncludeRecordByStatus)
            {
                result = result.Select(s => new DataSample<T>(s.Time, s.Value, s.Status, s.Quality) { IsMissing = s.IsMissing });
            }

            return Task.FromResult<IReadOnlyList<DataSample<T>>>(result.ToList());
        }

        internal IReadOnlyList<DataSample<T>> GetSamples(DateTime from, DateTime to, bool forecast)
        {
            var source = forecast ? forecastSamples : samples;
            lock (samples)
            {
                return source.Values.Where(s => s.Time >= from && s.Time <= to).ToList();
            }
        }

        private void Add(SortedList<DateTime, DataSample<T>> target, IEnumerable<DataSample<T>> newSamples)
        {
            lock (samples)
            {
                foreach (var sample in newSamples)
                {
                    target[sample.Time] = sample;
                }
            }
        }
    }

    /// <summary>A time series of numbers.</summary>
    public class ScalarTimeSeries : TimeSeriesBase<double> { }

    /// <summary>Where samples and comments are kept; the stand-in has one, the default.</summary>
    public sealed class TimeSeriesDataContainer
    {
        internal static readonly TimeSeriesDataContainer Default = new();
    }

    public interface ITimeSeriesDataContainerManager
    {
        Task<TimeSeriesDataContainer> GetDefaultAsync(CancellationToken cancellationToken = default);
    }

    public class TimeSeriesDataContainerManager : ITimeSeriesDataContainerManager
    {
        public Task<TimeSeriesDataContainer> GetDefaultAsync(CancellationToken cancellationToken = default) => Task.FromResult(TimeSeriesDataContainer.Default);
    }

    public record DataSamplesComment(string Message, DateTime UpdatedDateTime);

    public record DataSamplesCommentTime(DateTime Time, IReadOnlyList<DataSamplesComment> Comments);

    public record DataSamplesComments(IReadOnlyList<DataSamplesCommentTime> Times);

    /// <summary>Comments whose time lies in the interval, both ends included.</summary>
    public record DataSamplesCommentCriteria(IntervalTime Interval);

    public interface IDataSamplesCommentManager
    {
        Task<DataSamplesComments> FindAsync(TimeSeriesDataContainer container, TimeSeriesBase<double> timeSeries, DataSamplesCommentCriteria criteria, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// In-memory comments per series and time, all in the one (default) container; the host seeds them
    /// with <see cref="AddComment"/>.
    /// </summary>
    public class DataSamplesCommentStore : IDataSamplesCommentManager
    {
        private readonly ConcurrentDictionary<Guid, ConcurrentBag<(DateTime Time, DataSamplesComment Comment)>> comments = new();

        public void AddComment(Guid timeSeriesId, DateTime time, string message, DateTime updatedDateTime) =>
            comments.GetOrAdd(timeSeriesId, _ => new()).Add((time, new DataSamplesComment(message, updatedDateTime)));

        public Task<DataSamplesComments> FindAsync(TimeSeriesDataContainer container, TimeSeriesBase<double> timeSeries, DataSamplesCommentCriteria criteria, CancellationToken cancellationToken = default)
        {
            var found = comments.TryGetValue(timeSeries.Id, out var bag) ? bag.ToArray() : [];
            var times = found
                .Where(c => c.Time >= criteria.Interval.Start && c.Time <= criteria.Interval.End)
                .GroupBy(c => c.Time)
                .OrderBy(g => g.Key)
                .Select(g => new DataSamplesCommentTime(g.Key, g.Select(c => c.Comment).OrderBy(c => c.UpdatedDateTime).ToList()))
                .ToList();
            return Task.FromResult(new DataSamplesComments(times));
        }
    }
}

namespace Lordetro.Em2s.Application.TimeSeries
{
    /// <summary>Tells the validity of a sample from its status (and quality, for raw samples).</summary>
    public static class ValidityStatusHelper
    {
        public static DataSampleValidityStatus GetValidityStatus<T>(DataSample<T> sample) =>
            sample.Status == DataSampleStatus.Raw && sample.Quality == DataSampleQuality.Bad
                ? DataSampleValidityStatus.Invalid
                : sample.Status.Validity;

        public static bool IsValid(DataSampleValidityStatus status) =>
            status is not (DataSampleValidityStatus.Invalid or DataSampleValidityStatus.ManuallyInvalidated or DataSampleValidityStatus.ManuallyHidden);
    }
}
