CREATE DATABASE IF NOT EXISTS solmevex;
CREATE USER IF NOT EXISTS 'solmevex'@'localhost' IDENTIFIED BY 'solmevex';
GRANT ALL ON solmevex.* TO 'solmevex'@'localhost';
