-- Sample database for the OLE DB stand-in: the tables and columns that the program reads from the
-- pharmacy ERP's Access file, as SQLite. Dates are relative to today, stored as
-- 'yyyy-MM-dd HH:mm:ss' text: L-1 to L-4 in the last week, L-5 to L-9 one in each of the five
-- months before this one, at least 19 days back. Make it with: sqlite3 pms12.accdb < pms12.sql
CREATE TABLE company (name TEXT(80), address1 TEXT(80), address2 TEXT(80), phone1 TEXT(20), bstno TEXT(20));
CREATE TABLE district (districtno INTEGER, districtname TEXT(50));
CREATE TABLE party (pcode INTEGER, pname TEXT(80), accounttype INTEGER, partydistrict INTEGER, address1 TEXT(80), address2 TEXT(80), phone1 TEXT(20), bstno TEXT(20));
CREATE TABLE product (pno1 INTEGER, pname TEXT(80), company INTEGER, minimum DOUBLE);
CREATE TABLE stock (pno1 INTEGER, batchno TEXT(20), quantity DOUBLE);
CREATE TABLE sale (invno TEXT(20), invdate DATETIME, pcode INTEGER, salespersonno INTEGER, gross CURRENCY, totaltax CURRENCY, total CURRENCY, noitem INTEGER, type TEXT(10), transport TEXT(40));
CREATE TABLE saledetail (invno TEXT(20), pno1 INTEGER, PRODUCTNAME TEXT(80), quantity DOUBLE, freequantity DOUBLE, rate CURRENCY, tax CURRENCY, discountper DOUBLE, discount CURRENCY, NetAmount CURRENCY, batchno TEXT(20), RecPos INTEGER);
CREATE TABLE purchase (invno TEXT(20), invdate DATETIME, pcode INTEGER, total CURRENCY, saletax CURRENCY, noitem INTEGER);

INSERT INTO company VALUES ('Shree Medical Distributors', '12 Station Road', 'Indore 452001', '0731-2345678', '23ABCDE1234F1Z5');

INSERT INTO district VALUES (1, 'Indore'), (2, 'Ujjain'), (3, 'Dewas');

-- customers (accounttype 10), salesmen (30), manufacturers (40)
INSERT INTO party VALUES
 (101, 'City Care Pharmacy', 10, 1, '5 MG Road', 'Indore', '98260 11111', '23AAACC1111A1Z1'),
 (102, 'Lifeline Chemists', 10, 2, '8 Tower Chowk', 'Ujjain', '98260 22222', '23AAACL2222B1Z2'),
 (103, 'Apollo Medicos', 10, 1, '22 AB Road', 'Indore', '98260 33333', '23AAACA3333C1Z3'),
 (104, 'Village Health Store', 10, NULL, 'Main Bazar', 'Sonkatch', '98260 44444', ''),
 (201, 'Ravi Kumar', 30, 1, '', '', '99770 00001', ''),
 (202, 'Suresh Patel', 30, 2, '', '', '99770 00002', ''),
 (203, 'Anil Mehta', 30, 3, '', '', '99770 00003', ''),
 (301, 'Cipla Ltd', 40, NULL, 'Mumbai', '', '', ''),
 (302, 'Sun Pharma', 40, NULL, 'Mumbai', '', '', ''),
 (303, 'Mankind Pharma', 40, NULL, 'New Delhi', '', '', '');

INSERT INTO product VALUES (1, 'Azithral 500', 301, 20), (2, 'Pan 40', 302, 10), (3, 'Amlokind 5', 303, 15), (4, 'Cetcip 10', 301, 5);

INSERT INTO stock VALUES (1, 'B101', 12), (2, 'B201', 50), (3, 'B301', 15), (4, 'B401', 100);

INSERT INTO sale VALUES
 ('L-1', datetime(date('now')), 101, 201, 690, 34.5, 724.5, 2, 'CASH', 'By hand'),
 ('L-2', datetime(date('now')), 102, 202, 600, 30, 630, 1, 'CREDIT', 'VRL Logistics'),
 ('L-3', datetime(date('now', '-1 day')), 103, 201, 220, 11, 231, 2, 'CREDIT', ''),
 ('L-4', datetime(date('now', '-3 days')), 104, NULL, 150, 7.5, 157.5, 1, 'CASH', ''),
 ('L-5', datetime(date('now', 'start of month', '-1 month', '+9 days')), 102, 203, 200, 10, 210, 1, 'CREDIT', ''),
 ('L-6', datetime(date('now', 'start of month', '-2 months', '+9 days')), 101, 202, 300, 15, 315, 1, 'CREDIT', ''),
 ('L-7', datetime(date('now', 'start of month', '-3 months', '+9 days')), 103, 203, 300, 15, 315, 1, 'CASH', ''),
 ('L-8', datetime(date('now', 'start of month', '-4 months', '+9 days')), 102, 201, 320, 16, 336, 1, 'CREDIT', ''),
 ('L-9', datetime(date('now', 'start of month', '-5 months', '+9 days')), 101, 202, 100, 5, 105, 1, 'CASH', '');

INSERT INTO saledetail VALUES
 ('L-1', 1, 'Azithral 500', 10, 1, 50, 25, 0, 0, 525, 'B101', 1),
 ('L-1', 2, 'Pan 40', 5, 0, 40, 9.5, 5, 10, 199.5, 'B201', 2),
 ('L-2', 3, 'Amlokind 5', 20, 2, 30, 30, 0, 0, 630, 'B301', 1),
 ('L-3', 2, 'Pan 40', 4, 0, 40, 8, 0, 0, 168, 'B201', 1),
 ('L-3', 3, 'Amlokind 5', 2, 0, 30, 3, 0, 0, 63, 'B301', 2),
 ('L-4', 1, 'Azithral 500', 3, 0, 50, 7.5, 0, 0, 157.5, 'B101', 1),
 ('L-5', 4, 'Cetcip 10', 10, 0, 20, 10, 0, 0, 210, 'B401', 1),
 ('L-6', 1, 'Azithral 500', 6, 0, 50, 15, 0, 0, 315, 'B101', 1),
 ('L-7', 3, 'Amlokind 5', 10, 0, 30, 15, 0, 0, 315, 'B301', 1),
 ('L-8', 2, 'Pan 40', 8, 0, 40, 16, 0, 0, 336, 'B201', 1),
 ('L-9', 4, 'Cetcip 10', 5, 0, 20, 5, 0, 0, 105, 'B401', 1);

INSERT INTO purchase VALUES
 ('P-1', datetime(date('now')), 301, 5250, 250, 3),
 ('P-2', datetime(date('now', '-10 days')), 302, 2100, 100, 2),
 ('P-3', datetime(date('now', 'start of month', '-1 month', '+4 days')), 303, 3150, 150, 2);
