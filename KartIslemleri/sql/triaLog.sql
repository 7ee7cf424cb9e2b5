CREATE TABLE cardinfo (cardno INTEGER PRIMARY KEY, kind nvarchar(20), customername nvarchar(100), btime datetime, etime datetime, rooms nvarchar(10), password nvarchar(6));
