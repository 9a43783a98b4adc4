-- Example rows for the AlbeVio example, loaded after AlbeVio/schema.sql: firm 1 (database
-- VELMEVIK, version 2.30), its active period 1, and the user ADMIN.
INSERT INTO L_CAPIFIRM (NR, MAJVERSNR, MINVERSNR, DBNAME) VALUES (1, 2, 30, 'VELMEVIK');
INSERT INTO L_CAPIPERIOD (NR, FIRMNR, ACTIVE) VALUES (1, 1, 1);
INSERT INTO L_CAPIUSER (NAME) VALUES ('ADMIN');
