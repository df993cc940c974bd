-- The radius database of UserDB: the VPN accounts' passwords as RADIUS check attributes.
CREATE DATABASE IF NOT EXISTS radius;
USE radius;

CREATE TABLE IF NOT EXISTS radcheck (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(64) NOT NULL DEFAULT '',
    attribute VARCHAR(64) NOT NULL DEFAULT '',
    op CHAR(2) NOT NULL DEFAULT '==',
    value VARCHAR(253) NOT NULL DEFAULT '',
    KEY username (username(32))
);
