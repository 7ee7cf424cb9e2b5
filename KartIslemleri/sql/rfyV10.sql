CREATE TABLE hotel (hno int);
CREATE TABLE room (rname nvarchar(10) PRIMARY KEY, rmm nvarchar(6), rno int, fno int, bno int);
CREATE TABLE generaldata (maxcardno int);
