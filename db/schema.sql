-- The service log of CIS_Generation for MariaDB, and the user of the service's connection string.
-- Loadable again and again: mariadb -uroot < db/schema.sql
CREATE DATABASE IF NOT EXISTS cis_generation;
CREATE USER IF NOT EXISTS 'cis_generation'@'localhost' IDENTIFIED BY 'cis_generation';
GRANT ALL PRIVILEGES ON cis_generation.* TO 'cis_generation'@'localhost';
USE cis_generation;

CREATE TABLE IF NOT EXISTS ServiceLog (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    RequestUri VARCHAR(500),
    RequestMessage LONGTEXT,
    ResMessage LONGTEXT,
    CreatedOn TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //
CREATE OR REPLACE PROCEDURE sp_TPA_InsertServiceLog(IN RequestUri VARCHAR(500), IN RequestMessage LONGTEXT)
BEGIN
    INSERT INTO ServiceLog (RequestUri, RequestMessage) VALUES (RequestUri, RequestMessage);
    SELECT LAST_INSERT_ID() AS Id;
END//

CREATE OR REPLACE PROCEDURE SP_UpdateLogs(IN Id INT, IN ResMessage LONGTEXT)
BEGIN
    UPDATE ServiceLog AS l SET l.ResMessage = ResMessage WHERE l.Id = Id;
END//
DELIMITER ;
