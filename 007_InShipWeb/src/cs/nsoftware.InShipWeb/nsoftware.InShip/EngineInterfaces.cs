/*
 * Declares the internal contracts the public wrapper classes rely on. It covers callback
 * interfaces that receive status codes, messages, flags and data chunks, writers and buffers that
 * accept bytes or text, and a shipment service that is configured through setters and fed byte
 * ranges. It also declares a family of per-operation error notifiers, plus the WrapFunc delegate
 * and IDescriptiveProps interface that the list and detail classes in this document use. Only
 * signatures appear here, so call order and error handling are up to each implementer.
 */
namespace MimeCore {

  internal interface IStatusReporter {
    void Notify(int code, string message);
    void Acknowledge(int code);
  }

  /// <summary>
  /// Wider than IStatusReporter. WriteChunk pairs a 64-bit offset with an int length, so a chunk
  /// can sit at a position beyond int range while its own size stays within int.
  /// </summary>
  internal interface IResponseHandler {
    void Notify(int code, string message);
    void NotifyDetailed(string name, int code, string message);
    void Warn(int code, string message);
    void Acknowledge(int code);
    void Fail(int code, string message);
    void Log(string name, string value);
    void SetFlags(string name, bool[] flags);
    void Submit(string first, string second, string third, string fourth, string fifth, bool enabled);
    void Reject(string name, int code, string message);
    void Dismiss(int code);
    void WriteChunk(int id, long offset, int length, byte[] data);
  }

  internal interface ILabelWriter {
    void WriteBytes(byte[] buffer);
    void WriteText(string text);
    void Append(int mode, string value);
    void WriteLine(string line);
    void WriteField(string field);
  }

  /// <summary>
  /// Writes take an int offset and count, but the position comes back as a long, so the buffered
  /// total can grow past what any single write can address.
  /// </summary>
  internal interface IStreamBuffer {
    void WriteRange(byte[] buffer, int offset, int count);
    byte[] GetBytes();
    long GetPosition();
  }

  internal interface IMessageSender {
    void Notify(int code, string message);
    void NotifyWith(string key, int code, string message);
    void Send(byte[] buffer, bool last);
    void Report(int code, string message);
    void Record(int code, string message);
    void Flush();
  }

  internal interface IRequestBuilder {
    void Build(byte[] data, string first, string second, string third, int offset, int count);
    void BuildSimple(byte[] data, string first, string second, string third, bool enabled);
    void Format(string name, int code, string value, int length);
    void Describe(int code, string message);
    void Tag(string value);
  }

  /// <summary>
  /// Maps a stored object to the object callers see. The list classes pass their static Wrap
  /// method, which returns a value unchanged when it already has the public type and otherwise
  /// builds a new wrapper around it.
  /// </summary>
  internal delegate object WrapFunc(object obj);

  /// <summary>
  /// Implemented by SEDDetail and USPSAccount. Both forward these calls to their inner engine
  /// object when that object also implements this interface, and otherwise return an empty array
  /// and false.
  /// </summary>
  internal interface IDescriptiveProps {
    string[] GetDescriptiveProps();
    bool GetShouldSerialize();
  }

  internal interface IBlockWriter {
    void WriteBlock(byte[] buffer, int offset, int count);
  }

  /// <summary>
  /// The Set methods, Initialize and Reset configure the service, while Process, Store and Transmit
  /// carry byte ranges given as offset and count. Transmit also passes a total. This declaration
  /// imposes no order between configuration and data calls.
  /// </summary>
  internal interface IShipmentService {
    bool IsReady();
    int Process(byte[] buffer, int offset, int count);
    void Store(byte[] buffer, int offset, int count);
    void Transmit(byte[] buffer, int offset, int count, int total);
    object GetRequest();
    object GetResponse();
    void Initialize(NotificationArgs args);
    void SetRequestId(string id);
    void SetResponseId(string id);
    void SetTestMode(bool enabled);
    void SetOptions(CertificateData options);
    void SetContext(object context);
    void SetTimeout(int timeout);
    void SetPackage(PackageInfo package);
    void SetVerbose(bool enabled);
    void SetStrict(bool enabled);
    void SetErrorSink(IComponentEvents sink);
    void Reset();
    void SetLogging(bool enabled);
  }

  /// <summary>
  /// Every per-operation notifier extends IComponentEvents and adds FireError. The rate, manifest,
  /// label, payment, ship, delivery, insurance and customs variants also add FireNotification,
  /// while address, pickup, track, void and service have FireError only.
  /// </summary>
  internal interface IRateErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface IAddressErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
  }

  internal interface IPickupErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
  }

  internal interface ITrackErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
  }

  internal interface IManifestErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface ILabelErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface IPaymentErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface IShipErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface IVoidErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
  }

  internal interface IServiceErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
  }

  internal interface IDeliveryErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface IInsuranceErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  internal interface ICustomsErrorNotifier : IComponentEvents {
    void FireError(int code, string description);
    void FireNotification(string message);
  }

  /// <summary>
  /// Batch counterpart of IResponseHandler. Fail takes a name instead of a code, NotifyDetailed
  /// appears as NotifyWith, Log is absent and Report is added.
  /// </summary>
  internal interface IBatchResponseHandler {
    void Notify(int code, string message);
    void NotifyWith(string name, int code, string message);
    void Warn(int code, string message);
    void Fail(string name, string message);
    void SetFlags(string name, bool[] flags);
    void Submit(string first, string second, string third, string fourth, string fifth, bool enabled);
    void Reject(string name, int code, string message);
    void Acknowledge(int code);
    void WriteChunk(int id, long offset, int length, byte[] data);
    void Dismiss(int code);
    void Report(int code, string message);
  }

}
