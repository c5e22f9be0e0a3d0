// LiteDB's global BsonMapper is not safe for the first mapping of a type from two threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
