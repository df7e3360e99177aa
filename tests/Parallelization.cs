// Some tests point FENMENEX_DB_DIR (the database stand-in's folder) elsewhere for a while: run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
