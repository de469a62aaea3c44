CREATE TABLE tblHR (Item text, Setting text);
