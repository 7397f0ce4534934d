// The fixtures start servers of their own (the SQL Server, SQS and service stand-ins, RabbitMQ) and some set process-wide
// settings (appSettings, AWS_* variables): the test classes run one after another so they don't race for them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
