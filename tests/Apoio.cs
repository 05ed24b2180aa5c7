using Xunit;

// Os testes abrem formulários e mudam a configuração estática de DbSql: um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
