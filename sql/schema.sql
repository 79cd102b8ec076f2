-- The back end's database on MariaDB: the tables and the procedures that src/MyClass.cs calls
-- (see shared/procedures.md). Re-runnable: mariadb < sql/schema.sql
CREATE DATABASE IF NOT EXISTS plan;
CREATE USER IF NOT EXISTS 'plan'@'localhost' IDENTIFIED BY 'plan';
GRANT ALL ON plan.* TO 'plan'@'localhost';
USE plan;
