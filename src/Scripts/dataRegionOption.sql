-- The settings a new database starts with: option 12, a centralized mark reference, is off
-- (each office keeps its own reference).
INSERT INTO RegionOptionSet (Id, ValueData) VALUES (12, N'0')
